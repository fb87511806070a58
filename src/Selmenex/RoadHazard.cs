/*
 * Drives a tumbling hazard on a faux road. Start finds the car (a Flasher found in the scene) and
 * the FauxRoad, gives the mesh a random orientation and spin step, sets z to −5 and takes the road
 * slices. Update advances the rotation every frame but writes it to the mesh only in steps of 1/24
 * s. CheckForDamagePlayer removes the hazard on a hit, and DeathSequence slides it away while
 * growing it.
 */
using UnityEngine;

namespace Selmenex {
    public class RoadHazard : MonoBehaviour {
        
        public Transform mesh;
        public bool rotate = true;
        public AnimationCurve yCurve;
        float _moveTime = 4f;
        public AudioClip[] impacts;
        public Camera hazardCamera;
        Vector3 _targetPos = Vector3.zero;
        GameObject _car;
        FauxRoad _road;
        float _moveTimer;
        Vector3 _startPos;
        Vector3 _force;
        Quaternion _meshRotation;
        float _rotTimer;

    private void Start()     {
        _car = FindObjectOfType<Flasher>().gameObject;
        _road = FindObjectOfType<FauxRoad>();
        _moveTimer = 0;
        _meshRotation = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));

        GetNewForce();
        transform.position = new Vector3(transform.position.x, transform.position.y, -5);
        _startPos = transform.position;
        _lastY = _startPos.y;
        _roadSlices = _road.RoadSlices;
        // The integer Random.Range excludes 2, so x becomes −3, 0 or 3. y is then set 5 units
        // above the last road slice, and z is fixed at −5.
        _targetPos += (Vector3.right * (float)Random.Range(-1, 2) * 3);
        _targetPos += (Vector3.up * _roadSlices[_roadSlices.Count - 1].transform.position.y) + (Vector3.up * 5f);
        _targetPos = new Vector3(_targetPos.x, _targetPos.y, -5);
    }

    private float _maxRotForce = 10;
    void GetNewForce()     {
        // Each axis of the spin step lies in [−10, 10] degrees and is applied once per Update, so
        // spin speed follows the frame rate.
        _force = new Vector3(Random.Range(-_maxRotForce, _maxRotForce), Random.Range(-_maxRotForce, _maxRotForce), Random.Range(-_maxRotForce, _maxRotForce));
    }

    int _fps = 24;
    private float _lastY;
    private bool _hasLanded;
    private bool _finished;
    private System.Collections.Generic.List<SpriteRenderer> _roadSlices;

    void Update()     {
            // Rotation builds up before the early returns, so it keeps advancing even on frames
            // that leave the mesh untouched.
            if (rotate)
                _meshRotation = _meshRotation * Quaternion.Euler(_force);

        if (_finished)
            return;

        if (_roadSlices == null)
            return;

        _rotTimer += Time.deltaTime;
        // The mesh takes the latest rotation at most once per 1/24 ≈ 0.042 s, which gives a
        // stepped spin.
        if (_rotTimer >= (float)1/_fps) {
            mesh.rotation = _meshRotation;
            _rotTimer = 0;
            }

    }

        public void CheckForDamagePlayer()
        {
            // A hit is any horizontal distance under 2 from the road camera. It flashes the car
            // red, reports the hit to the road and removes the hazard.
            float dist = Mathf.Abs(_road.camera.transform.position.x- transform.position.x);
            if (dist < 2f)
            {
                _car.GetComponent<Flasher>().Flash(3, 0.1f, Color.red, 0.5f);
                _road.CarHit();
                Destroy(gameObject);
            }
        }

        System.Collections.IEnumerator DeathSequence()
        {
            float t = 0;
            _rotTimer = 0;
            Vector3 start = transform.position;
            // The end point is 10 units down and 10 × x sideways, pushing the hazard away from x =
            // 0. Over about a second the scale grows from 1 to 2.
            Vector3 end = start + Vector3.down * 10f + Vector3.right * transform.position.x * 10f;
            while (t < 1f)
            {
                t += Time.deltaTime;
                transform.position = Vector3.Lerp(start, end, t);
                transform.localScale = Vector3.one * (1f + t);
                yield return null;
            }
            Destroy(gameObject);
        }
    }
}
