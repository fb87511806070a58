/*
 * Spawns hazards on a timer and moves each one along the road slices that FauxRoad lays out each
 * frame. A hazard starts at a random spawn point, which is carried from the robot camera's screen
 * space into the hazard camera's world. For its landing time it is blended from there onto its
 * road lane. It then follows the slices and grows until past the collision point, where it makes
 * one damage check and then fades out. Its progress speed, slices and layer all depend on
 * FauxRoad's velocity and robot distance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
  public class HazardSpawner : MonoBehaviour
  {
    public FauxRoad road;
    public Camera hazardCam;
    public Transform[] spawnPoints;
    public RoadHazard[] hazardPrefabs;
    public AnimationCurve landingAnimation;

    public float timeBetweenSpawns = 2f;
    private int _spawnIndex;

    private float _spawnTimer;
    
    private int _decorLayer;

    private void Start()
    {
      _decorLayer = LayerMask.NameToLayer("Decor");
    }

    private void Update()
    {
      _spawnTimer += Time.deltaTime;

      if(_spawnTimer >= timeBetweenSpawns)
      {
        // Subtracting keeps the overshoot: a timer of 2.03 with a 2 second gap leaves 0.03, so the
        // next spawn comes 1.97 seconds later.
        _spawnTimer -= timeBetweenSpawns;
        StartCoroutine(SpawnHazard());
      }
    }

    public IEnumerator SpawnHazard()
    {
      float _minSize = .05f;
      float _maxSize = 1f;
      float _yOffset = 1f;
      float _zOffset = -5f;
      float _progressModifier = .25f;
      float _landingTime = 2f;
      float _collisionPoint = 0.9f;
      float _xFactor = .4f;

      // The integer Random.Range excludes its maximum, so the lane is -1, 0 or 1.
      int spawnLane = Random.Range(-1, 2);
      var spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)];
      var startWorldPos = spawnPoint.position;
      var startScreenPoint = (Vector2)road.robotCamera.WorldToScreenPoint(startWorldPos);
      Vector3 startPoint = hazardCam.ScreenToWorldPoint(startScreenPoint);
      startPoint.z = _zOffset;

      // Prefabs are taken in turn: with three prefabs, spawns 0, 1, 2 and 3 use prefabs 0, 1, 2
      // and 0.
      var hazard = Object.Instantiate(hazardPrefabs[_spawnIndex % hazardPrefabs.Length], startPoint, Quaternion.identity, null);
      hazard.transform.localScale = _minSize * Vector3.one;
      hazard.name = "Hazard " + _spawnIndex;
      hazard.rotate = true;
      var hazardMesh = hazard.mesh.GetComponent<MeshRenderer>();
      Color startColor = hazardMesh.material.color;

      List<SpriteRenderer> slices = road.RoadSlices;
      int t = slices.Count - road.robotDistance;
      Debug.Log("Hazard target: Slice " + t);
      // With 200 slices and robotDistance 100, progress starts at 0.5; its fifth power, 0.03125,
      // puts the hazard near slice 191.8, at the far end of the list.
      float hazardProgress = (float)t / slices.Count;
      float hazardLifetime = 0f;

      _spawnIndex++;

      bool _hasDamaged = false;
      while (hazardProgress < 1f && hazard != null)
      {
        // At maxVelocity progress gains 0.25 per second; a stopped car freezes the hazard.
        hazardProgress += (road.velocity / road.maxVelocity) * Time.deltaTime * _progressModifier;
        hazardLifetime += Time.deltaTime;


        // below is copy pasted from fauxroad for spawning trees


        var t1 = Mathf.Pow(hazardProgress, 5);

        // find low
        float lerper = Mathf.Lerp(slices.Count - 2, 0, t1);
        // Lerping from Count - 2 keeps lower + 1 inside the list.
        int lower = (int)lerper;

        var low = slices[lower];
        var high = slices[lower + 1];
        float lerpOverride = lerper - lower;
        var pos = Vector3.Lerp(low.transform.position, high.transform.position, lerpOverride);

        var size = Mathf.Lerp(low.size.x, high.size.x, lerpOverride);
        pos.x += (size * _xFactor * spawnLane);
        pos.y += (_yOffset * t1);
        pos.z = _zOffset;

        // spawn at camera
        if(hazardLifetime < _landingTime)
        { 
          var targ = pos;
          var s = hazardCam.ScreenToWorldPoint(road.robotCamera.WorldToScreenPoint(spawnPoint.position));
          pos = Vector3.Lerp(targ, s, landingAnimation.Evaluate(hazardLifetime / _landingTime));
          // Pull X closer based on lifetime
          pos.x = Mathf.Lerp(s.x, targ.x, hazardLifetime / _landingTime);
        }
        else
        {
          hazard.rotate = false;
        }

        hazard.transform.position = pos;

        hazard.transform.localScale = Vector3.Lerp(Vector3.one * _minSize, Vector3.one * _maxSize, t1);
        
        hazard.mesh.gameObject.layer = road.robotDistance < lower ? _decorLayer : 0;


        if (hazardProgress > _collisionPoint)
        {
          if(!_hasDamaged)
          {
            _hasDamaged = true;
            hazard.CheckForDamagePlayer();
          }
          else
          {
            // m runs from 0 at 0.9 to 1 at 1.0, so progress 0.95 gives alpha 0.5.
            float m = (hazardProgress - _collisionPoint) * (1 / (1 - _collisionPoint));
            startColor.a = (1f - m) / 1f; // god is watching us
            hazardMesh.material.color = startColor;
          }
        }

        yield return null;
      }

      // The loop also ends when Unity reports the hazard as destroyed, so this check skips a
      // second Destroy.
      if (hazard)
        Destroy(hazard.gameObject);
    }
  }
}
