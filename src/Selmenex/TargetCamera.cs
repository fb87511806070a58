/*
 * Moves an orthographic camera each LateUpdate so it trails a target through a dead-zone window,
 * or stays near a fixed focus point, then clamps that position into a bounds box shrunk by the
 * view's half-size. A call to SetCameraBounds with a curve does not apply the new bounds at once.
 * Instead, LateUpdate blends the camera from a start point to the position clamped into the new
 * bounds over the given time, eases the move window toward targets set by TweenBounds, and commits
 * the bounds when the timer runs out. Shake and manualPositionMod are added on top of the stored
 * _cameraPosition, so following and clamping work from the unshaken position. Awake publishes the
 * instance and disables the camera, the next LateUpdate enables it, and screenRect is rebuilt
 * after each move so others can test visibility.
 */
using System.Collections;
using System.Linq;
using Selmenex.Utilities;
using UnityEngine;

namespace Selmenex
{
    public class TargetCamera : MonoBehaviour
    {
        /// <summary>
        /// The component whose Awake ran last; CameraShake reaches the camera through this.
        /// </summary>
        public static TargetCamera instance;

        /// <summary>
        /// When true, the followed position is used directly, with no bounds clamping or transition
        /// blending.
        /// </summary>
        public bool unrestricted;
        public bool showDebugInfo;
        public Transform target;

        /// <summary>
        /// When there is no target, the camera is clamped to within followDistance of this point.
        /// </summary>
        public Vector2 focusVector;
        /// <summary>
        /// Half-range on each axis around focusVector; zero pins the camera to focusVector.
        /// </summary>
        public Vector2 followDistance;
        public Vector2 offset;
        /// <summary>
        /// Base area, shrunk by _cameraExtents before use, that seeds activeBounds on the first
        /// clamped frame and is used by FollowTarget and FocusAtPosition.
        /// </summary>
        public Rect bounds;

        [Range(0, 10)]
        public float scrollMultiplierY;

        private Bounds? _activeBounds;
        /// <summary>
        /// Half-size of the view, computed once in Awake, so later changes to orthographicSize are
        /// not reflected here.
        /// </summary>
        private Vector2 _cameraExtents;

        /// <summary>
        /// The first non-null value assigned to activeBounds; the parameterless FollowPlayer
        /// overloads and ResetCameraZone return to it.
        /// </summary>
        private Bounds? _defaultZone;

        private float _transitionTime;
        private float _transitionTimer;
        private Vector3 _transitionStartPos;
        private AnimationCurve _transitionCurve;

        private float _shakeTimer;
        /// <summary>
        /// Position before shake and manual offset; following and clamping read and write this
        /// rather than transform.position.
        /// </summary>
        private Vector3 _cameraPosition;
        private Vector3 _positionModifier;
        [HideInInspector]
        public Vector3 manualPositionMod;

        private IEnumerator _boundsTween;

        /// <summary>
        /// Setting a value also records it as the default zone if none exists yet; assigning null
        /// leaves the default unset.
        /// </summary>
        public Bounds? activeBounds
        {
            get => _activeBounds;
            set
            {
                _activeBounds = value;
                if (!_defaultZone.HasValue)
                {
                    _defaultZone = _activeBounds;
                }
            }
        }
        public Camera camera { get; private set; }
        /// <summary>
        /// Destination bounds of a running transition; non-null only until LateUpdate commits them.
        /// </summary>
        public Bounds? _transitionBounds { get; private set; }

        public float orthographicSize
        {
            get
            {
                if (!camera)
                {
                    return 3.75f;
                }
                return camera.orthographicSize;
            }
        }

        /// <summary>
        /// Uses the render texture's aspect if one is set, otherwise the screen's; e.g. 1920x1080
        /// with size 5 gives about 1.778 * 5 ≈ 8.89.
        /// </summary>
        public float halfWidth
        {
            get
            {
                if (camera && camera.targetTexture)
                {
                    return ((float)camera.targetTexture.width / (float)camera.targetTexture.height) * camera.orthographicSize;
                }
                if (!camera)
                {
                    return 6.6666665f;
                }
                return ((float)Screen.width / (float)Screen.height) * orthographicSize;
            }
        }
        /// <summary>
        /// Includes the shake offset, because it is built from transform.position.
        /// </summary>
        public Rect screenRect { get; private set; }

        public Vector3 extents => new Vector3(halfWidth, orthographicSize);

        /// <summary>
        /// The camera stays disabled until the first LateUpdate has placed it.
        /// </summary>
        private void Awake()
        {
            instance = this;
            camera = GetComponent<Camera>();
            camera.enabled = false;

            float height = camera.orthographicSize;
            float width = 1.775f; // needs to be modified for non-16:9 aspect ratios
            // With size 3.75 this gives a half-width of 6.65625.
            float modifiedWidth = height * width;

            _cameraExtents = new Vector2(modifiedWidth, height);

            _cameraPosition = transform.position;

            // Seeding the targets with the current window means a transition started without
            // TweenBounds lerps toward the same values and leaves the window unchanged.
            _previousMoveWindowSize = _targetMoveWindowSize = moveWindowSize;
            _previousMoveWindowOffset = _targetMoveWindowOffset = moveWindowOffset;
        }

        /// <summary>
        /// Records the target's position so that the first LateUpdate sees a zero delta.
        /// </summary>
        private void Start()
        {
            RenderCamera.instance.SetMainCamera(this);
            screenRect = new Rect
            {
                min = (transform.position - extents),
                max = (transform.position + extents)
            };

            if (target)
            {
                _previousTargetPosition = target.position;
            }
        }

        /// <summary>
        /// Limits the active bounds to the inspector rect, then starts a transition toward a
        /// zero-size box at the target's current point. After the commit, the restricted box is a
        /// single point, which holds the camera there even if the target moves.
        /// </summary>
        public void FollowTarget(Transform newTarget, AnimationCurve curve, float time = 1f)
        {
            target = newTarget;
            focusVector = newTarget.position;

            Bounds modifiedBounds = RestrictToCamera(new Bounds(bounds.center, bounds.size));
            activeBounds = modifiedBounds;
            SetCameraBounds(new Bounds(focusVector, Vector3.zero), curve, time);
        }

        /// <summary>
        /// Same as FollowTarget but clears the target, so LateUpdate clamps around focusVector
        /// instead of following.
        /// </summary>
        public void FocusAtPosition(Vector2 pos, AnimationCurve curve, float time = 1f)
        {
            Bounds modifiedBounds = RestrictToCamera(new Bounds(bounds.center, bounds.size));
            activeBounds = modifiedBounds;

            focusVector = pos;
            target = null;
            SetCameraBounds(new Bounds(pos, Vector3.zero), curve, time);
        }

        /// <summary>
        /// A zero-time transition commits on the next LateUpdate. _defaultZone must already hold a
        /// value, or .Value throws.
        /// </summary>
        public void FollowPlayer()
        {
            FollowPlayer(new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)), 0f);
        }

        public void FollowPlayer(AnimationCurve curve, float time = 1f)
        {
            target = Player.instance.transform;
            SetCameraBounds(_defaultZone.Value, curve, time);
        }

        public void FollowPlayer(Bounds bounds)
        {
            FollowPlayer(new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)), bounds, 0f);
        }

        public void FollowPlayer(AnimationCurve curve, Bounds bounds, float time = 1f)
        {
            target = Player.instance.transform;
            SetCameraBounds(bounds, curve, time);
        }

        private Vector2 _previousMoveWindowSize;
        private Vector2 _previousMoveWindowOffset;
        private Vector2 _targetMoveWindowSize;
        private Vector2 _targetMoveWindowOffset;

        private Vector3 _previousTargetPosition;

        /// <summary>
        /// Runs after Update, so the target has already moved this frame. Order: follow, add shake,
        /// clamp or blend, publish screenRect, store the target position.
        /// </summary>
        void LateUpdate()
        {
            if (!camera.enabled)
            {
                camera.enabled = true;
            }

            Vector3 adjustedCameraPosition;

            if (target)
            {
                // The camera moves by the target's frame delta times the scroll multipliers; with
                // scrollMultiplierX 1.5, a 2-unit step moves it 3 units, letting it catch up ahead
                // of the window.
                Vector3 currentTargetDifference = target.position - _previousTargetPosition;

                currentTargetDifference.x *= scrollMultiplierX;
                currentTargetDifference.y *= scrollMultiplierY;

                adjustedCameraPosition = _cameraPosition + currentTargetDifference;

                _windowRect.x = adjustedCameraPosition.x - moveWindowSize.x / 2 + moveWindowOffset.x;
                _windowRect.y = adjustedCameraPosition.y - moveWindowSize.y / 2 + moveWindowOffset.y;
                _windowRect.width = moveWindowSize.x;
                _windowRect.height = moveWindowSize.y;

                if (!(_windowRect.Contains(target.position))) // if the taret is out of the window, it will determine how much the camera should move (potentially on both axes)
                {
                    Vector3 targetDifference = target.position - adjustedCameraPosition;
                    targetDifference.x -= moveWindowOffset.x;
                    targetDifference.y -= moveWindowOffset.y;

                    // Moves only the excess beyond half the window. With a window 2 wide and the
                    // target 1.5 right of the window centre, this adds 0.5, which leaves the
                    // target on the edge.
                    adjustedCameraPosition.x += DifferenceOutOfBounds(targetDifference.x, moveWindowSize.x);
                    adjustedCameraPosition.y += DifferenceOutOfBounds(targetDifference.y, moveWindowSize.y);
                }
            }
            else
            {
                // No target: the camera is only pulled back when it is farther than followDistance
                // from focusVector.
                Vector2 restrictions = focusVector;
                adjustedCameraPosition = new Vector3(
                        Mathf.Clamp(_cameraPosition.x, restrictions.x - followDistance.x, restrictions.x + followDistance.x),
                        Mathf.Clamp(_cameraPosition.y, restrictions.y - followDistance.y, restrictions.y + followDistance.y),
                        _cameraPosition.z);
            }

            // camera shake
            _positionModifier = Vector3.zero;
            // Amplitude fades linearly, so with effect 0.25 and half the duration left, offsets
            // are drawn from ±0.125. Unscaled time keeps shaking while timeScale is zero.
            if (_shakeTimer > 0)
            {
                float activeShakeEffect = _shakeEffect * (_shakeTimer / _shakeDuration);
                _positionModifier = new Vector3(Random.Range(-activeShakeEffect, activeShakeEffect), Random.Range(-activeShakeEffect, activeShakeEffect)); // shake on both axes
                _shakeTimer -= Time.unscaledDeltaTime;
            }

            _positionModifier += manualPositionMod;

            if (unrestricted)
            {
                _cameraPosition = adjustedCameraPosition;
                transform.position = _cameraPosition + _positionModifier;
            }
            else
            {
                Bounds b;

                // Seeds activeBounds from the inspector rect on the first clamped frame, which
                // also fixes the default zone; the position set here is overwritten below.
                if (activeBounds == null)
                {
                    Bounds modifiedBounds = RestrictToCamera(new Bounds(bounds.center, bounds.size));
                    _cameraPosition = ClampVectorToBounds(adjustedCameraPosition, modifiedBounds);
                    transform.position = _cameraPosition + _positionModifier;
                    activeBounds = new Bounds(bounds.center, bounds.size);
                }

                b = activeBounds.Value;

                if (showDebugInfo)
                {
                    DrawDebugBounds(b);
                }

                // Shrunk after drawing, so the debug outline shows the unshrunk area.
                b = RestrictToCamera(b);

                Vector3 result = Vector3.zero;

                if (_transitionBounds != null)
                {
                    // Commits the transition: the destination becomes active and the window takes
                    // its target values.
                    if (_transitionTimer >= _transitionTime)
                    {
                        activeBounds = _transitionBounds;
                        result = ClampVectorToBounds(adjustedCameraPosition, RestrictToCamera(activeBounds.Value));
                        _transitionBounds = null;
                        _transitionInterupt = false;

                        moveWindowSize = _targetMoveWindowSize;
                        moveWindowOffset = _targetMoveWindowOffset;
                    }
                    else
                    {
                        _transitionTimer += Time.unscaledDeltaTime;
                        // Progress runs from 0 to 1 over the transition time, shaped by the curve.
                        float t = _transitionCurve.Evaluate(_transitionTimer / _transitionTime);
                        Bounds oldBounds = _transitionBounds.Value;

                        if (showDebugInfo)
                        {
                            DrawDebugBounds(oldBounds);
                        }

                        oldBounds = RestrictToCamera(oldBounds);

                        Vector3 oldBoundsVector;

                        // If interrupted or not following the player, the blend starts from the
                        // camera's position when the transition began. Otherwise it starts from
                        // the clamp inside the current bounds, which keeps tracking the player.
                        if (_transitionInterupt || target != Player.instance.transform)
                        {
                            oldBoundsVector = _transitionStartPos;
                        }
                        else
                        {
                            oldBoundsVector = ClampVectorToBounds(adjustedCameraPosition, RestrictToCamera(activeBounds.Value));
                        }
                        // Despite its name, oldBounds holds the destination bounds, so this is the
                        // end point of the blend.
                        Vector3 newBoundsVector = ClampVectorToBounds(adjustedCameraPosition, oldBounds);

                        // Each frame lerps from the already-moved value with a growing t, so the
                        // window gets there faster than linearly and matches at t = 1.
                        moveWindowSize = Vector2.Lerp(moveWindowSize, _targetMoveWindowSize, t);
                        moveWindowOffset = Vector2.Lerp(moveWindowOffset, _targetMoveWindowOffset, t);

                        result = Vector3.Lerp(oldBoundsVector, newBoundsVector, t);
                    }
                }
                else
                {
                    // With no transition running, any leftover interruption flag is cleared and
                    // the position is simply clamped.
                    _transitionInterupt = false;
                    result = ClampVectorToBounds(adjustedCameraPosition, b);
                }

                _cameraPosition = result;
                transform.position = result + _positionModifier;
            }

            screenRect = new Rect
            {
                min = (transform.position - extents),
                max = (transform.position + extents)
            };

            if (target)
            {
                _previousTargetPosition = target.position;
            }
        }

        /// <summary>
        /// Subtracts the current offset so the stored position matches p; the next LateUpdate may
        /// still clamp it.
        /// </summary>
        public void SetPosition(Vector3 p)
        {
            transform.position = p;
            _cameraPosition = p - _positionModifier;
        }

        private void DrawDebugBounds(Bounds b)
        {
            Debug.DrawLine(b.min, new Vector3(b.min.x, b.max.y), Color.red);
            Debug.DrawLine(new Vector3(b.min.x, b.max.y), b.max, Color.red);
            Debug.DrawLine(b.max, new Vector3(b.max.x, b.min.y), Color.red);
            Debug.DrawLine(new Vector3(b.max.x, b.min.y), b.min, Color.red);
        }

        private Vector3 ClampVectorToBounds(Vector3 inputVector, Bounds restriction)
        {
            return new Vector3(
                            Mathf.Clamp(inputVector.x, restriction.min.x, restriction.max.x),
                            Mathf.Clamp(inputVector.y, restriction.min.y, restriction.max.y),
                            inputVector.z);
        }

        /// <summary>
        /// Returns how far a signed offset lies beyond half the window, keeping its sign; e.g. -1.7
        /// with a window of 2 gives -0.7, and anything within ±1 gives 0.
        /// </summary>
        private static float DifferenceOutOfBounds(float differenceAxis, float windowAxis)
        {
            if ((Mathf.Abs(differenceAxis)) <= (windowAxis / 2))
                return 0;

            return differenceAxis - (windowAxis / 2) * Mathf.Sign(differenceAxis);
        }

        /// <summary>
        /// Clamping the camera centre into the shrunken box keeps the view edges inside the
        /// original box. Any axis smaller than the view collapses to zero, which pins the centre
        /// there; e.g. extents (10, 5) minus (6.65625, 3.75) give (3.34375, 1.25).
        /// </summary>
        private Bounds RestrictToCamera(Bounds input)
        {
            Bounds output = input;

            output.extents -= (Vector3)_cameraExtents;

            if (output.extents.x < 0)
            {
                output.extents = new Vector3(0, output.extents.y, 0);
            }

            if (output.extents.y < 0)
            {
                output.extents = new Vector3(output.extents.x, 0, 0);
            }

            return output;
        }

        /// <summary>
        /// Switches instantly and cancels any running transition.
        /// </summary>
        public void SetCameraBounds(Bounds newZone)
        {
            _transitionBounds = null;
            _transitionInterupt = false;
            activeBounds = newZone;
            Debug.Log("Setting camera zone to " + newZone);
        }

        /// <summary>
        /// Starts or restarts a timed transition. If one was already running, it is flagged as
        /// interrupted so the blend starts from the current on-screen position. A time of zero
        /// commits on the next frame.
        /// </summary>
        public void SetCameraBounds(Bounds newBounds, AnimationCurve transition, float time = 1f)
        {
            _transitionStartPos = transform.position;
            _transitionTime = time;
            _transitionTimer = 0f;
            _transitionCurve = transition;

            if (_transitionBounds != null)
            {
                _transitionInterupt = true;
            }
            _transitionBounds = newBounds;

            Debug.Log("Setting camera zone (3 params) to " + newBounds);
        }

        public void SetCameraZone(ICameraTransitionConfig config)
        {
            SetCameraBounds(config.m_newZone.bounds, config.m_transition, config.m_time);
        }

        /// <summary>
        /// Sets the move-window targets before starting the transition so the window eases along
        /// with the bounds; forceInterupt makes the blend start from the current position even when
        /// following the player.
        /// </summary>
        public void TweenBounds(Bounds newBounds, ICameraTransitionConfig config, bool forceInterupt)
        {
            if (activeBounds == null)
            {
                activeBounds = newBounds;
            }

            _previousMoveWindowOffset = _targetMoveWindowOffset;
            _previousMoveWindowSize = _targetMoveWindowSize;
            _targetMoveWindowOffset = config.m_moveWindowOffset;
            _targetMoveWindowSize = config.m_moveWindowSize;

            if (forceInterupt)
            {
                _transitionInterupt = true;
            }
            SetCameraBounds(newBounds, config.m_transition, config.m_time);
        }

        /// <summary>
        /// Instant change; a running transition still overrides this when it commits.
        /// </summary>
        public void ResetCameraZone()
        {
            activeBounds = _defaultZone;
        }

        /// <summary>
        /// Restarts at full strength, replacing any shake in progress.
        /// </summary>
        public void Shake(float duration = 0.5f, float effect = 0.25f)
        {
            _shakeDuration = duration;
            _shakeTimer = _shakeDuration;
            _shakeEffect = effect;
        }

        public void SetTargetTexture(RenderTexture texture)
        {
            camera.targetTexture = texture;
        }

        /// <summary>
        /// Draws the inspector bounds in yellow and the move window in green.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (showDebugInfo)
            {
                Vector2 topLeft = new Vector2(bounds.min.x, bounds.min.y);
                Vector2 topRight = new Vector2(bounds.max.x, bounds.min.y);
                Vector2 bottomLeft = new Vector2(bounds.min.x, bounds.max.y);
                Vector2 bottomRight = new Vector2(bounds.max.x, bounds.max.y);

                Debug.DrawLine(bottomLeft, bottomRight, Color.yellow);
                Debug.DrawLine(topLeft, topRight, Color.yellow);
                Debug.DrawLine(topLeft, bottomLeft, Color.yellow);
                Debug.DrawLine(topRight, bottomRight, Color.yellow);

                DrawDebugBox();
            }
        }

        [Header("New Stuff")]
        [Tooltip("Should be at least 1.1, as for this to work, the camera has to move faster than the player. Otherwise, it behaves as if the camera is locked to the player.")]
        [Range(0, 10)]
        public float scrollMultiplierX = 1.5f;

        [Space(10)]
        [Tooltip("The player will be kept within this area on the screen. If you have trouble visualizing it, turn on the Debug Visuals below and press play to see it.")]
        public Vector2 moveWindowSize = new Vector2(2f, 2f);

        [Tooltip("If the root of your character is at the feet, you can set this offset to half the player's height to compensate. You can also just use it to keep the box low to the ground or whatever you like.")]
        public Vector2 moveWindowOffset = new Vector2(0f, -1f);

        private Rect _windowRect;

        private bool _transitionInterupt;

        /// <summary>
        /// Also rebuilds _windowRect from the rendered position, but LateUpdate rebuilds it before
        /// use, so this only affects what is drawn.
        /// </summary>
        private void DrawDebugBox()
        {
            if (!Application.isEditor)
                return;

            // Draw the window
            Vector3 position = transform.position;
            float windowPositionX = position.x - moveWindowSize.x / 2 + moveWindowOffset.x;
            float windowPositionY = position.y - moveWindowSize.y / 2 + moveWindowOffset.y;
            _windowRect = new Rect(windowPositionX, windowPositionY, moveWindowSize.x, moveWindowSize.y);

            Vector3 A = new Vector3(_windowRect.xMin, _windowRect.yMin, 0);
            Vector3 B = new Vector3(_windowRect.xMax, _windowRect.yMin, 0);
            Vector3 C = new Vector3(_windowRect.xMax, _windowRect.yMax, 0);
            Vector3 D = new Vector3(_windowRect.xMin, _windowRect.yMax, 0);
            Debug.DrawLine(A, B, Color.green);
            Debug.DrawLine(B, C, Color.green);
            Debug.DrawLine(C, D, Color.green);
            Debug.DrawLine(D, A, Color.green);
        }

        private float _shakeDuration = 0.5f;

        private float _shakeEffect = 0.25f;
    }
}
