/*
 * Paces an object back and forth along a line at `angle`, between two limits computed from its
 * start position. limitOffset says where the start sits on that line, from 0 at the negative limit
 * to 1 at the positive one. animationCurve shapes the motion. Each frame's displacement is passed
 * to an optional platform so riders move with it. In edit mode, changing limitOffset slides the
 * object so that the limits stay in place.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FloatingPacer : MonoBehaviour
{
    [Tooltip("Range of 0 means pace until collision")]
    [Range(1, 24)]
    public float limitDistance;

    [Range(0, 1)]
    public float limitOffset = 0.5f;

    [Range(-180, 180)]
    public float angle; 
    public float speed = 5f;

    [SerializeField]
    private bool _negative;
    
    public AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1); 

    public BaseMovingPlatform platform;

    /// <summary>
    /// Unit vector for `angle`; 0 points right, positive angles rotate counter-clockwise.
    /// </summary>
    private Vector3 _direction;
    
    private Vector3 _positiveLimit;

    private Vector3 _negativeLimit;

    private float _lastOffset;
    
    private void Awake()
    {
        SetLimitsBasedOnPosition();
        SetMoveTime();
        // Remembers the offset so the edit-mode Update can detect inspector changes.
        _lastOffset = limitOffset;
    }

    private float _moveTimer;
    private float _moveTime;

    
    private void Update()
    {
        if (Application.isPlaying)
        {
            UpdatePosition();
        }
        else if (_lastOffset != limitOffset)
        {
            // Moves by the offset change times the distance so the limits stay fixed. For example,
            // with distance 10 and the offset going from 0.5 to 0.3, the object moves back 2, and
            // pos + 10·0.7 still equals the old pos + 10·0.5.
            var diff = limitOffset - _lastOffset;
            _direction = Quaternion.Euler(0, 0, angle) * Vector3.right;
            transform.position += _direction * diff * limitDistance;
            _lastOffset = limitOffset;
        }
    }

    private void SetMoveTime()
    {
        // Travel time for one full pass. With limits 10 apart and speed 5 it is 2 s.
        _moveTime = Vector3.Distance(_negativeLimit, _positiveLimit) / speed;
        // Starting the timer at the offset's share of the time places the object at its start
        // position on a linear curve. An offset of 0.3 with a 2 s pass gives 0.6 s.
        _moveTimer = limitOffset * _moveTime;
    }

    private void UpdatePosition()
    {
        // Reaching either end flips direction and clamps the timer so progress stays within 0 to
        // 1.
        if (_moveTimer >= _moveTime || _moveTimer <= 0)
        {
            OnFinishMove();
            _moveTimer = Mathf.Clamp(_moveTimer, 0, _moveTime);
        }

        var progress = animationCurve.Evaluate(_moveTimer / _moveTime);
        var position = transform.position;
        // The position is overwritten from the limits each frame, so other movement applied to
        // this object is lost.
        transform.position = Vector3.Lerp(_negativeLimit, _positiveLimit, progress);
        // Displacement is taken after the move so passengers get exactly this frame's motion.
        var deltaPos = transform.position - position;
        if (platform)
        {
            platform.ApplyPassengerMotion(deltaPos);
        }
        _moveTimer += Time.deltaTime * (_negative ? -1 : 1);
    }

    private void OnFinishMove()
    {
        _negative = !_negative;
    }

    private void SetLimitsBasedOnPosition()
    {
        _direction = Quaternion.Euler(0, 0, angle) * Vector3.right;
        // Splits limitDistance around the start point. With distance 10 and offset 0.3, the
        // positive limit is 7 ahead and the negative limit is 3 behind.
        _positiveLimit = transform.position + _direction * limitDistance * (1 - limitOffset);
        _negativeLimit = transform.position - _direction * limitDistance * limitOffset;
    }

    private void OnDrawGizmos()
    {
        // Recomputes limits from the current position only outside play, because during play they
        // must stay fixed while the object moves.
        if (limitDistance > 0 && !Application.isPlaying)
        {
            SetLimitsBasedOnPosition();

            // Perpendicular to the travel line in the XY plane, used as the base for the
            // arrowheads.
            var normal = Vector3.Cross(_direction, Vector3.forward);

            if (_negative)
            {
                normal = -normal;
            }
            // The two rotations produce the arrowhead strokes at each limit. `_negative` mirrors
            // them to show the starting direction.
            var arrow1 = Quaternion.Euler(0,0,-45) * normal;
            var arrow2 = Quaternion.Euler(0,0,45) * normal;
            
            //Positive Limit
            Debug.DrawLine(transform.position, _positiveLimit, Color.white);
            Debug.DrawLine(_positiveLimit, _positiveLimit + arrow1 * 0.5f, Color.white);
            Debug.DrawLine(_positiveLimit, _positiveLimit - arrow2 * 0.5f, Color.white);
            
            //Negative Limit
            Debug.DrawLine(transform.position, _negativeLimit, Color.white);
            Debug.DrawLine(_negativeLimit, _negativeLimit + arrow1 * 0.5f, Color.white);
            Debug.DrawLine(_negativeLimit, _negativeLimit - arrow2 * 0.5f, Color.white);
        }
    }
}
