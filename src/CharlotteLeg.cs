/*
 * Drives a multi-segment leg with a two-pass solver. Each frame the target is set directly,
 * followed from a transform, or animated along an arched Bezier step, and it is clamped to the
 * leg's reach. A backward pass then places the joint points from the target end toward the base,
 * and a forward pass positions, rotates, sizes and layers the segment, joint and foot sprites
 * along those points. Damage lowers health, flashing on hits and deactivating the object at zero.
 * Respawn reactivates it and grows the segments back from zero while sweeping the target down in
 * an arc.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Selmenex;

/// <summary>
/// With this attribute Update, and so SolveLeg, also runs in the editor, so the leg follows its
/// target while editing.
/// </summary>
[ExecuteInEditMode]
public class CharlotteLeg : MonoBehaviour, IDamageable
{
    /// <summary>
    /// Length of each segment in world units, indexed like segments; their sum is the leg's reach.
    /// RespawnRoutine temporarily overwrites these values.
    /// </summary>
    public float[] segmentSizes;
    public CharlotteLegSegment[] segments;
    /// <summary>
    /// joints[k] sits at the start of segments[k + 1]; the first segment has no joint and surplus
    /// entries are ignored.
    /// </summary>
    public SpriteRenderer[] joints;
    public SpriteRenderer foot;
    public bool flipBend = false;
    public int sortingOrder = 0;
    public GameObject explosion;
    public AudioClip contactSound;
    public AudioClip hurtSound;
    public AudioClip respawnSound;

    /// <summary>
    /// When set, its position replaces the target every Update, overriding SetTarget and any
    /// MoveTarget animation.
    /// </summary>
    public Transform targetTransform;

    /// <summary>
    /// Each segment's share of the total length, rebuilt on every SolveLeg call.
    /// </summary>
    float[] _segmentLengthRatios;
    Vector3 _target;
    public Vector3 target
    { get { return _target; } }

    public float health = 10f;

    public bool moving { get; private set; } = false;

    Flasher _flasher;
    /// <summary>
    /// Health captured in Awake and restored by Respawn.
    /// </summary>
    float _maxHealth;

    bool _respawning = false;

    public float length
    {
        get
        {
            return segmentSizes.Sum();
        }
    }

    private void Awake()
    {
        _flasher = GetComponent<Flasher>();
        _maxHealth = health;
    }

    public void SetTarget(Vector3 target)
    {
        _target = target;
    }

    /// <summary>
    /// Starts an arched step toward target over time seconds; calling it with the current target
    /// does nothing. StopAllCoroutines cancels any running step, and also a running RespawnRoutine.
    /// </summary>
    public void MoveTarget(Vector3 target, float time)
    {
        if (_target != target)
        {
            StopAllCoroutines();
            StartCoroutine(Move(target, time));
        }
    }

    IEnumerator Move(Vector3 target, float time)
    {
        moving = true;

        float t = 0f;
        Vector3 pos = _target;
        // Control points raised one unit above the start and end lift the target into an arc
        // rather than a straight slide.
        BezierCurve bezierCurve = new BezierCurve()
        {
            p0 = pos,
            p1 = pos + Vector3.up,
            p2 = target + Vector3.up,
            p3 = target
        };

        while (t < time)
        {
            t += Time.deltaTime;
            _target = bezierCurve.CalculatePoint(t / time);

            yield return null;
        }

        if (contactSound)
        {
            AudioManager.PlayClip(contactSound, 1f, 1f, 128);
        }

        // t can pass time on the last frame, so the exact end point is assigned after the loop.
        _target = target;
        moving = false;
    }

    public void Update()
    {
        if (targetTransform)
        {
            SetTarget(targetTransform.position);
        }


        if (!_respawning)
        {
            SolveLeg();
        }
    }

    public void SolveLeg()
    {
        // Solve the leg

        Vector3[] points = new Vector3[segments.Length + 1];
        Vector3 _pos = transform.position;
        Vector3 _targ = _target;
        Vector3 _dif = _targ - _pos;
        float _difMag = _dif.magnitude;
        Vector3 _difNorm = _dif.normalized;
        float _length = length;

        // Clamp an unreachable target onto the reach sphere along the same direction, e.g. base at
        // origin, length 2, target (3,0,0) becomes (2,0,0).
        if (_difMag > _length)
        {
            _targ = _pos + _difNorm * _length;
            _dif = _targ - _pos;
            _difMag = _length;
        }

        points[0] = _pos;
        points[points.Length - 1] = _targ;
        float remainder = _difMag;

        // Example: sizes {1, 1} give ratios {0.5, 0.5}.
        _segmentLengthRatios = new float[segmentSizes.Length];

        for (int i = 0; i < segmentSizes.Length; i++)
        {
            _segmentLengthRatios[i] = segmentSizes[i] / _length;
        }

        // Forward Pass / Repositioning
        int seg = segments.Length - 1;
        // Walk backward from the point nearest the target to the base, placing each joint so its
        // segment reaches the already placed point after it; remainder holds the distance from the
        // base to that point.
        for (int i = points.Length - 2; i >= 0; i--)
        {
            CharlotteLegSegment segment = segments[seg];
            Vector3 nextPoint = points[i + 1];
            float segmentSize = segmentSizes[seg];

            if (i != 0)
            {
                float _lengthRatioSum = 0f;
                for (int j = seg; j >= 0; j--)
                {
                    _lengthRatioSum += _segmentLengthRatios[j];
                }

                // This segment's share of the remaining distance is its ratio over the ratios of
                // itself and all segments before it. With sizes {1, 1} and a target 1.5 away, the
                // last segment gets 0.5 of 1.5, so 0.75.
                float segmentNormRatio = _segmentLengthRatios[seg] / _lengthRatioSum;

                float remainingMagnitude = remainder * segmentNormRatio;

                if (i != 0)
                {
                    // Bias toward the segment's real length; continuing the example, Lerp(0.75, 1,
                    // 0.66) is about 0.915.
                    remainingMagnitude = Mathf.Lerp(remainingMagnitude, segmentSize, 0.66f);
                }

                Vector3 dir = (_pos - nextPoint).normalized;
                Vector3 newPos = nextPoint + dir * remainingMagnitude;

                // Pythagoranting time, buckaroo
                if (remainingMagnitude < segmentSize && i != 0)
                {
                    // Shorter than the segment, so the joint is pushed sideways by the other leg
                    // of a right triangle: sqrt(1 - 0.915²) is about 0.40 in the example, which
                    // bends the knee.
                    float bend = Mathf.Sqrt(segmentSize * segmentSize - remainingMagnitude * remainingMagnitude);

                    // Perpendicular to dir within the XY plane.
                    Vector3 axis = Vector3.Cross(dir, Vector3.forward);

                    // The bend side depends on flipBend and on whether the parent is unrotated, so
                    // a rotated parent mirrors the knee; the leg therefore needs a parent
                    // transform.
                    if (flipBend == (transform.parent.rotation == Quaternion.identity))
                    {
                        axis = -axis;
                    }

                    newPos += axis * bend;
                }

                // Rescale so this segment is exactly segmentSize long, whatever the offsets above
                // added.
                newPos = nextPoint + (newPos - nextPoint).normalized * segmentSize;

                points[i] = newPos;
            }
            else
            {
                // Finally reposition second-to-last segment
                // with one side being given
                points[i] = _pos;

                // With two or more segments, the first joint is pulled to the first segment's
                // length from the base along its current direction. The segment after it is then
                // drawn at whatever length results, since the second pass sizes sprites from
                // actual point distances.
                if (points.Length > 2)
                {
                    // Lock the second point in line with the first too
                    Vector3 nextPoiner = points[i + 1];
                    Vector3 next = points[i + 2];
                    Vector3 dir = nextPoiner - _pos;

                    if (dir.magnitude != segmentSize)
                    {
                        points[i + 1] = _pos + dir.normalized * segmentSize;
                    }
                }
            }

            // Distance from the base to the point just placed, feeding the next iteration's share
            // calculation.
            remainder = (_pos - points[i]).magnitude;
            seg--;
        }

        seg = 0;
        Vector2 footPos = Vector2.zero;

        // Second pass
        // Now we're just setting segment positions
        for (int i = 1; i < points.Length; i++)
        {
            // Second pass walks base to tip: each segment sprite sits at the midpoint of its two
            // points with its up axis along them.
            CharlotteLegSegment segment = segments[seg];
            Vector3 point = points[i];
            Vector3 lastPoint = points[i - 1];

            Vector3 diff = point - lastPoint;

            if (i == points.Length - 1)
            {
                if (foot)
                {
                    // Move the foot out of the way of the joint
                    point -= diff.normalized * foot.sprite.bounds.size.y;
                    diff = point - lastPoint;
                    // The foot is later placed at this shortened end and rotated like the last
                    // segment, so it covers the stretch up to the target point.
                    footPos = point;
                }
            }

            Vector3 position = lastPoint + (diff * 0.5f);

            segment.transform.position = position;

            segment.transform.rotation = Quaternion.FromToRotation(Vector3.up, diff.normalized);

            // Segments take even sorting orders from sortingOrder, and each joint takes the odd
            // order just above its segment so it draws on top.
            segment.sortingOrder = sortingOrder + seg * 2;

            int jointY = seg - 1;
            if (jointY >= 0 && jointY < joints.Length)
            {
                SpriteRenderer joint = joints[jointY];
                joint.sortingOrder = segment.sortingOrder + 1;
                joint.transform.position = lastPoint;
                joint.transform.rotation = segment.transform.rotation;
            }

            // Width is the fixed _pixels value and height is the actual point distance, so a
            // stretched or shortened segment resizes its sprite and colliders.
            segment.SetSize(new Vector2(_pixels, diff.magnitude));

            seg++;
        }

        if (foot)
        {
            foot.transform.position = footPos;
            foot.transform.rotation = segments[segments.Length - 1].transform.rotation;
        }
    }

    public bool OverStretched()
    {
        // Compares squared lengths to avoid a square root; true when the target lies beyond the
        // reach SolveLeg clamps to.
        return length * length < (_target - transform.position).sqrMagnitude;
    }

    /// <summary>
    /// Fixed sprite and collider width of each segment in world units.
    /// </summary>
    const float _pixels = 5f / 32f;

    public void Damage(float amount, DamageType damageType)
    {
        Damage(amount, damageType, false);
    }

    public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
    {
        // Hits on an inactive or disabled leg are ignored, so a deactivated leg takes no further
        // damage.
        if (!isActiveAndEnabled)
        {
            return;
        }

        health -= amount;

        if (health <= 0f)
        {
            // Stopping coroutines before deactivating ends any step or respawn animation.
            StopAllCoroutines();
            Instantiate(explosion, transform.position, Quaternion.identity);
            _flasher.StopFlash();
            gameObject.SetActive(false);
        }
        else
        {
            _flasher.Flash(1, 0.25f, Color.red, 0.5f);
            AudioManager.PlayClip(hurtSound, 1f, 1f, 128);
        }
    }

    public void Respawn(Vector3 target)
    {
        // The object must be active before StartCoroutine, since Unity cannot start coroutines on
        // an inactive object.
        gameObject.SetActive(true);
        health = _maxHealth;
        StartCoroutine(RespawnRoutine(target));
    }

    public IEnumerator RespawnRoutine(Vector3 target)
    {
        float[] origSegmentSizes = new float[segmentSizes.Length];

        BezierCurve bezierCurve = new BezierCurve();
        // top and side use length before the sizes are zeroed below, so the arc starts one full
        // leg length above target and bulges half a length sideways.
        Vector3 top = target + Vector3.up * length;
        Vector3 side = flipBend ? Vector3.left : Vector3.right;

        side *= length * 0.5f;
        bezierCurve.p0 = top;
        bezierCurve.p1 = top + side;
        bezierCurve.p2 = target + side;
        bezierCurve.p3 = target;

        // Original sizes are kept aside and the live ones zeroed so the leg starts collapsed.
        for (int i = 0; i < segmentSizes.Length; i++)
        {
            origSegmentSizes[i] = segmentSizes[i];
            segmentSizes[i] = 0f;
        }

        if (respawnSound)
        {
            AudioManager.PlayClip(respawnSound, 1f, 1f, 128);
        }

        SetTarget(top);
        SolveLeg();

        float t = 0f;
        float time = 3f;

        while (t < time)
        {
            t += Time.deltaTime;
            float lerp = TweenTools.SmoothStep(t / time);

            for (int i = 0; i < segmentSizes.Length; i++)
            {
                // Lerps from the current, already grown value each frame, so sizes approach the
                // originals faster than the smoothstep curve alone.
                segmentSizes[i] = Mathf.Lerp(segmentSizes[i], origSegmentSizes[i], lerp);
            }

            SetTarget(bezierCurve.CalculatePoint(lerp));

            SolveLeg();
            yield return null;
        }

        AudioManager.PlayClip(contactSound, 1f, 1f, 128);

        // Restores the original array so no partial growth remains after the three-second
        // animation.
        segmentSizes = origSegmentSizes;
        SolveLeg();
    }

    Transform IDamageable.transform => transform;
}
