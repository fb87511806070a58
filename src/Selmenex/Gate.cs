/*
 * Drives a gate made of two sprite leaves placed on either side of its centre. The leaves shrink
 * from closed to open length and back, and their box colliders are resized in every Update to
 * match. State is 1 for open and -1 for closed, and LevelController records it. Awake picks the
 * start state and SetupGate lays out the leaves. Open and Close set the state, play a sound and
 * start a coroutine that animates the sizes with SmoothStep, ending in HardOpen or HardClose.
 * While that coroutine runs, _busy makes further Open and Close calls do nothing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace Selmenex
{
    [ExecuteInEditMode]
    public class Gate : MonoBehaviour, ILevelStateObject
    {
        public float gateWidth = 0.5f;

        public float size = 2f;

        /// <summary>
        /// Total open length, split between the two leaves in the same way that size is split for
        /// the closed gate.
        /// </summary>
        public float openSize = 0.25f;

        public float openCloseTime = 1f;

        public AudioClip openSound;
        public AudioClip closeSound;

        /// <summary>
        /// 1 is open and -1 is closed; 0 only before Awake.
        /// </summary>
        protected int _state = 0;

        public bool startOpen;

        public bool horizontal;

        public bool disableCollisionOnOpen = true;

        public SpriteRenderer gatePos;

        public SpriteRenderer gateNeg;

        public DialogueConditional openCondition;

        public UnityEvent onOpenStart;

        public UnityEvent onOpenComplete;

        public UnityEvent onCloseComplete;

        BoxCollider2D _gatePosCollider;

        BoxCollider2D _gateNegCollider;

        Vector2 _openSize;

        Vector2 _closedSize;

        /// <summary>
        /// True while an open or close coroutine runs; during that time Open, Close and so Toggle
        /// have no effect.
        /// </summary>
        bool _busy;

        public int id { get; set; }

        GameObject ILevelStateObject.gameObject => gameObject;

        public int state => _state;

        public bool isOpen => _state == 1;

        public BoxCollider2D gatePosCollider
        {
            // Fetched on first use and cached. It is null when gatePos is unset or has no
            // BoxCollider2D, and callers then skip the collider work.
            get
            {
                if(!_gatePosCollider && gatePos)
                {
                    _gatePosCollider = gatePos.GetComponent<BoxCollider2D>();
                }
                return _gatePosCollider;
            }
        }

        public BoxCollider2D gateNegCollider
        {
            get
            {
                if (!_gateNegCollider && gateNeg)
                {
                    _gateNegCollider = gateNeg.GetComponent<BoxCollider2D>();
                }
                return _gateNegCollider;
            }
        }

        private void Awake()
        {
            // A keyed openCondition overrides the inspector's startOpen, so the start state
            // follows the condition's current result.
            if (openCondition != null && !string.IsNullOrEmpty(openCondition.key))
            {
                startOpen = openCondition.Evaluate();
            }

            _state = startOpen ? 1 : -1;
            SetupGate();
        }

        private void Update()
        {
            if (!gatePos || !gateNeg)
            {
                return;
            }

            // In edit mode the layout is rebuilt every frame, so inspector changes show at once.
            if (!Application.isPlaying)
            {
                SetupGate();
            }

            if (gatePosCollider)
            {
                _gatePosCollider.offset = new Vector2(0, -gatePos.size.y / 2f);
                // Copying the sprite's current size makes the collider follow the open and close
                // animation frame by frame.
                _gatePosCollider.size = gatePos.size;
            }

            if (gateNegCollider)
            {
                _gateNegCollider.offset = new Vector2(0, gateNeg.size.y / 2f);
                _gateNegCollider.size = gateNeg.size;
            }
        }

        public void SetupGate()
        {
            Quaternion rotation;
            Vector3 localPos;
            if (horizontal)
            {
                // Rotates the leaves by -90 degrees about z. Each leaf sits size/2 along x instead
                // of y.
                rotation = Quaternion.Euler(0, 0, -90);
                localPos = new Vector3(size / 2f, 0, 0f);

            }
            else
            {
                rotation = Quaternion.identity;
                localPos = new Vector3(0, size / 2f, 0f);
            }
            // Each leaf is half of the total length. With the defaults, closed leaves are 0.5 by 1
            // and open leaves are 0.5 by 0.125.
            _openSize = new Vector2(gateWidth, openSize * 0.5f);
            _closedSize = new Vector2(gateWidth, size * 0.5f);

            gatePos.transform.rotation = rotation;
            gatePos.transform.localPosition = localPos;

            gateNeg.transform.rotation = rotation;
            gateNeg.transform.localPosition = -localPos;

            // Applies the start state at once and fires the matching complete event; in edit mode
            // this happens on every Update.
            if (startOpen)
            {
                HardOpen();
            }
            else
            {
                HardClose();
            }
        }

        public void Toggle()
        {
            if(_state == 1)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        public void Open()
        {
            if (_busy || _state == 1)
            {
                return;
            }
            // The state is set and recorded before the animation starts, so the recorded state
            // already reads open while the gate is still moving.
            SetState(1, true);

            if (openSound)
            {
                AudioManager.PlayClipAtPoint(openSound, transform.position, 1, 1f, 128);
            }

            StartCoroutine(OpenRoutine());
        }

        IEnumerator OpenRoutine()
        {
            _busy = true;
            float timer = 0;
            onOpenStart?.Invoke();

            // Colliders switch off as opening begins, and CloseRoutine switches them on as closing
            // begins, so the gate blocks throughout the close animation.
            if (disableCollisionOnOpen)
            {
                if (gatePosCollider)
                {
                    _gatePosCollider.enabled = false;
                }

                if (gateNegCollider)
                {
                    _gateNegCollider.enabled = false;
                }
            }

            while (timer < openCloseTime)
            {
                timer += Time.deltaTime;
                // Vector2.Lerp clamps progress to 1, and HardOpen then sets the exact final size.
                float progress = SmoothStep(timer / openCloseTime);

                Vector2 newSize = Vector2.Lerp(_closedSize, _openSize, progress);

                gatePos.size = newSize;
                gateNeg.size = newSize;

                yield return null;
            }

            HardOpen();
            _busy = false;
        }

        public void Close()
        {
            if (_busy || _state == -1)
            {
                return;
            }
            SetState(-1, true);

            if (closeSound)
            {
                AudioManager.PlayClipAtPoint(closeSound, transform.position, 1, 1f, 128);
            }

            StartCoroutine(CloseRoutine());
        }

        IEnumerator CloseRoutine()
        {
            _busy = true;
            float timer = 0;

            if (gatePosCollider)
            {
                _gatePosCollider.enabled = true;
            }

            if (gateNegCollider)
            {
                _gateNegCollider.enabled = true;
            }

            while (timer < openCloseTime)
            {
                timer += Time.deltaTime;
                float progress = SmoothStep(timer / openCloseTime);

                Vector2 newSize = Vector2.Lerp(_openSize, _closedSize, progress);

                gatePos.size = newSize;
                gateNeg.size = newSize;

                yield return null;
            }

            HardClose();
            _busy = false;
        }

        /// <summary>
        /// Eases from 0 to 1 by blending t² toward 1-(1-t)² by t. An input of 0 gives 0, 0.5 gives
        /// 0.25+(0.75-0.25)*0.5 = 0.5, and 1 gives 1.
        /// </summary>
        public float SmoothStep(float t)
        {
            float t2 = t * t;
            float sqrt = 1f - (1f - t) * (1f - t);
            return t2 + (sqrt - t2) * t;
        }

        public void HardOpen()
        {
            gatePos.size = _openSize;
            gateNeg.size = _openSize;

            if (disableCollisionOnOpen)
            {
                if (gatePosCollider)
                {
                    _gatePosCollider.enabled = false;
                }

                if (gateNegCollider)
                {
                    _gateNegCollider.enabled = false;
                }
            }

            onOpenComplete?.Invoke();
        }

        public void HardClose()
        {
            gatePos.size = _closedSize;
            gateNeg.size = _closedSize;

            if (gatePosCollider)
            {
                _gatePosCollider.enabled = true;
            }

            if (gateNegCollider)
            {
                _gateNegCollider.enabled = true;
            }
            onCloseComplete?.Invoke();
        }

        /// <summary>
        /// With record false the gate snaps straight to the state, and values other than 1 and -1
        /// change nothing visible. With record true the caller does the animating, and this method
        /// only reports the state.
        /// </summary>
        public void SetState(int state, bool record)
        {
            _state = state;

            if (!record)
            {
                if (_state == 1)
                {
                    HardOpen();
                }
                else if (_state == -1)
                {
                    HardClose();
                }
            }
            else if (LevelController.instance)
            {
                // Gates with a keyed openCondition aren't recorded, because Awake sets their state
                // from the condition.
                if (openCondition == null || string.IsNullOrEmpty(openCondition.key))
                {
                    LevelController.instance.RecordStateObject(this);
                }
            }
        }
    }
}
