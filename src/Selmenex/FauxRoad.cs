using System.Collections;
using System.Collections.Generic;
using Selmenex.UI;
using Selmenex.Utilities;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Selmenex
{
  /// <summary>
  /// Drives the whole chase each frame: road slices, grass bands, clouds, the robot's camera and
  /// turn, and spawns trees and boosts. Winning is distance below 85 and losing is lives reaching
  /// zero.
  /// </summary>
  public class FauxRoad : MonoBehaviour
  {
    public Camera camera;
    public Sprite[] roadSprites;
    public Sprite whiteSprite;
    public Transform clouds;
    public AnimationCurve xCurve;
    public AnimationCurve elevation;
    public Animator carAnimator;
    public Color grass1;
    public Color grass2;
    public Camera robotCamera;
    public Animator mechaKent;
    public SpriteRenderer vanSprite;
    public LineRenderer laser;
    public BoxCollider2D mechaTarget;
    public AudioClip laserSound;
    public AudioClip laserHitSound;
    public AudioClip mechaHurtSound;
    public bool autoAccelerate;
    public int robotDistance;
    public float robotMinOrhto;
    public float robotMaxOrhto;
    public Sprite treeSprite;
    public AnimationCurve perspectiveCurve;
    public AudioSource carEngine;
    public AudioClip carHit;
    public GameObject boostPrefab;

    public float steering = 5f;
    public float maxVelocity = 50f;
    public float acceleration = 25f;
    public float drag = 10f;
    public float gainCoefficient = 0.1f;
    public int orthoPower = 4;
    public float minRoadWidth = 1.5625f;
    public float maxRoadWidth = 26.625f;
    public float viewRotationWeight = 30f;
    public float roadRotationWeight = 240f;

    private AudioSource _robotVolume;
    private float _maxCameraX = 7.25f;
    private float _robotSpeedMultiplier = 1.25f;

    private bool _boosting;

    private List<SpriteRenderer> _roadSlices = new List<SpriteRenderer>();
    private List<SpriteRenderer> _grassSlices = new List<SpriteRenderer>();
    private float _trackLength = 5000f;
    private float _trackT;
    private float _velocity;
    private float _realRobotDistance;
    private float _previousHorizon;
    private float _progress;
    private int _sliceOffset;
    private int _treeCounter;
    private int _boostCounter;
    private int _decor;
    private int _lives = 3;
    private int _mechaHealth = 3;
    private const float _boostMod = 1.33f;

    private Rewired.Player _controller;
    private int _mechaDamage;
    private IEnumerator _laserRoutine;
    private Renderer[] _mechaRenderers;

    public List<SpriteRenderer> RoadSlices {  get { return _roadSlices; }  }
    public float velocity { get { return _velocity; } }

    private void Start()
    {
      CreateRoad();
      CreateGrass();
      mechaKent.SetTrigger("Run");
      _mechaRenderers = mechaKent.GetComponentsInChildren<Renderer>();
      _robotVolume = mechaKent.GetComponent<AudioSource>();
      _realRobotDistance = robotDistance;
      _decor = LayerMask.NameToLayer("Decor");
      _controller = ReInput.players.GetSystemPlayer();
      RenderCamera.instance.SetMaterial(false);
      UIManager.instance.HUD.SetHealthMax(_lives * 4);
      UpdateHUD();
    }

    private void UpdateHUD()
    {
      UIManager.instance.HUD.SetHealth(_lives * 4);
    }

    public void Update()
    {
      // Check for a win
      if(_realRobotDistance < 85f)
      {
        MusicManager.Stop();
        SceneManager.LoadScene(Constants.scenes_PostMechaChase);
        return;
      }
      
      // Acceleration and drag
      if (Input.GetKey(KeyCode.UpArrow) || autoAccelerate)
        _velocity += acceleration * Time.deltaTime * (_boosting ? _boostMod : 1f);
      else
      {
        _velocity -= drag * Time.deltaTime;
        if (_velocity < 0)
          _velocity = 0;
      }

      // Max specd
      if (_velocity > maxVelocity * (_boosting ? _boostMod : 1f))
        _velocity = maxVelocity * (_boosting ? _boostMod : 1f);
      carEngine.pitch = .25f + (_velocity / maxVelocity) * .75f;
      
      // Increase track progress by velocity
      _progress += _velocity * Time.deltaTime;

      // Loop progress to beginning of track
      if (_progress > _trackLength)
      {
        _progress = 0f;
        _treeCounter = 0;
        _boostCounter = 0;
      }

      if (_treeCounter < _progress / 3f)
      {
        _treeCounter++;
        StartCoroutine(SpawnTree());
      }

      if (_boostCounter < _progress / 500f)
      {
        _boostCounter++;
        StartCoroutine(SpawnBoost());
      }

      // Track which slice we should start the sprites from.
      _sliceOffset = (int)_progress % roadSprites.Length;

      // Normalized track value (0 = start, 1 = end)
      _trackT = _progress / _trackLength;

      // Evaluate point in front of viewer
      float futureT = (_progress + 1f) / _trackLength;

      // Get elevation and x values from track T
      float viewHeight = elevation.Evaluate(_trackT);
      float viewX = xCurve.Evaluate(_trackT);
      float futureHeight = elevation.Evaluate(futureT);


      //// UPDATE ROAD SLICES ////

      float pixelOffsetX = 0f;
      float worldOffset = 0f;

      // Steering and firing are read only while auto-accelerate is on, so input is locked out
      // during the pause after a hit.
      if (autoAccelerate)
        UpdateInput();

      // Keep track of horizon value to get horizon delta this frame
      float horizon = 0f;
      for (int i = 0; i < _roadSlices.Count; i++)
      {
        // Normalized t value, distance between current slice and the camera
        float t = (float)i / (float)_roadSlices.Count;

        // Calculate distance into the track this slice is
        float T = (_progress + Mathf.Pow(t, 5) * _roadSlices.Count) % _trackLength / _trackLength;

        // Get height and x values from track distance
        float height = elevation.Evaluate(T);
        float x = xCurve.Evaluate(T);

        // Calculate delta, where is this slice compared to the player
        float y = height - viewHeight;
        float deltaX = x - viewX;

        // Set sprite based on track point. Skew mass of road closer to camera by pushing t out.
        SpriteRenderer slice = _roadSlices[i];
        float spriteTrackValue = i;
        // The scale goes from 0.06125 near the camera to 1 far away, so near slices keep the same
        // sprite longer and the stripes look wider close up.
        spriteTrackValue *= Mathf.Lerp(0.06125f, 1f, Mathf.Pow(t, 2.5f));
        spriteTrackValue += _sliceOffset;
        spriteTrackValue = (int)spriteTrackValue % roadSprites.Length;
        slice.sprite = roadSprites[(int)spriteTrackValue];


        // PERSPECTIVE CALCULATIONS -----

        // Perspective curve is distance from camera
        // I have no idea how this works, but it looks cool.
        // Helps give the road a slope instead of just appearing flat, and smoothly accelerates corners and elevation
        // value can be between 0 (close) and 1 (far)
        // returns 1f at 0 and 0f at 1
        float perspective = perspectiveCurve.Evaluate(t);


        // Lerp world offset to account for camera shift
        // Ensures road that is far away isn't offset
        worldOffset = Mathf.Lerp(0f, camera.transform.position.x, t);


        // Pixel x offset of a slice,
        // lerp 0 to 16 with the size of delta x, then multiply by the sign of delta x so it goes the right way
        pixelOffsetX = Mathf.Lerp(0f, 16f, Mathf.Abs(deltaX)) * Mathf.Sign(deltaX);

        // Calculate _horizon, delta y from this to the one behind it, accounts for perspective
        // Essentially it's a measurement of how far up the horizon should be
        // The top slice, index = _roadSlice.Count, has a horizon of "0f - height * 8f", 8f acts as scaling

        float newHorizon = (-1f * (_roadSlices.Count - i)) / 32f + (y * 8);
        
        // Pixel Size
        // Moves road closer to player and accounts for perspective
        // pixel perfect: 1 unit / 16 pixels per unit = 0.0625, then / 2 = 0.03125
        float pixelSize = 0.03125f + (newHorizon - horizon);

        // stop pixel size from calculating below 1
        if (pixelSize < 0.03125f)
          pixelSize = 0.03125f;


        // Update Sprite
        // Resize road to account for width changes in perspective
        slice.size = new Vector2(Mathf.Lerp(maxRoadWidth, minRoadWidth, perspective), pixelSize);

        // Move road slice to account for pixel offset, perspective, and horizon changes
        slice.transform.position = new Vector3(pixelOffsetX + worldOffset, newHorizon);

        // GRASS CALCULATIONS -------
        SpriteRenderer grass = _grassSlices[i];

        float foo = (float)i / _roadSlices.Count;
        grass.color = GetGrassColor(foo);

        grass.size = new Vector2(maxRoadWidth * 3f, pixelSize);
        grass.transform.position = new Vector3(0f, newHorizon);

        // Store horizon so we can calculate delta during the next iteration.
        horizon = newHorizon;
      }


      //// UPDATE CLOUDS ////

      // uses first sprite, thats the one the lines are drawn to, the last segment in the array
      Vector3 firstLinePoint = _roadSlices[_roadSlices.Count - 1].transform.position;

      // I forgot how this worked but it keeps the line at a fixed screen y coord
      Vector3 localCloudPosition = camera.transform.InverseTransformPoint(firstLinePoint);
      
      // at last this uses that fixed y coord and pushes it up a little bit
      localCloudPosition.y *= .5f;
      clouds.transform.localPosition = localCloudPosition + Vector3.up * 2f;



      // Update robot position
      UpdateRobotDistance();

      // robot cam matches main cam, but zoomed out
      float t2 = (float)_realRobotDistance / _roadSlices.Count;
      robotCamera.orthographicSize = Mathf.Lerp(robotMinOrhto, robotMaxOrhto, Mathf.Pow(t2, orthoPower));
      // _realRobotDistance is clamped to Count - 1, so CeilToInt stays a valid index. The position
      // is blended between the two slices on either side of the robot so it moves smoothly.
      Vector3 targetRobotP = -_roadSlices[Mathf.CeilToInt(_realRobotDistance)].transform.position;
      int part1 = Mathf.FloorToInt(_realRobotDistance);
      Vector3 part2 = -_roadSlices[part1].transform.position;
      float part3 = _realRobotDistance - part1;
      Vector3 part4 = Vector3.Lerp(part2, targetRobotP, part3);
      part4.z = 0f;
      
      // keep machar in correct position
      float mechaRatio = robotCamera.orthographicSize / camera.orthographicSize;
      Vector3 robotCamPos = robotCamera.transform.position;
      robotCamPos = camera.transform.position * mechaRatio;
      robotCamPos.z = -10f;
      robotCamPos += part4 * mechaRatio;
      robotCamera.transform.position = robotCamPos;

      _previousHorizon = pixelOffsetX;

      UpdateMechaTransform();
    }

    /// <summary>
    /// vT is the slice's 0..1 position and the track progress is added to it, so the bands scroll.
    /// With tSkew 5, a slice at the horizon (vT = 1) at the start of the track gives 5 % 1 = 0,
    /// which is grass1.
    /// </summary>
    public Color GetGrassColor(float vT)
    {
      float vT2 = _progress / _trackLength;
      int tSkew = 5; // t * tSkew
      int perspectiveSkew = 4; // Mathf.Pow(vT, perspectiveSkew)
      int trackSpeed = 32; // vT2 * maxTrackSpeed
      return (Mathf.Pow(vT, perspectiveSkew) + vT2 * trackSpeed) * tSkew % 1 < .5f ? grass1 : grass2;
    }

    public void CreateRoad()
    {
      // Makes one slice per 1/32 unit of half the screen height. Each slice's sortingOrder is its
      // creation index, so after the list is reversed the nearest slice is drawn on top.
      float totalRoadSlices = camera.orthographicSize * 32f;
      for (int i = 0; i < totalRoadSlices; i++)
      {
        // create new slice
        SpriteRenderer slice = new GameObject("road (" + i + ")").AddComponent<SpriteRenderer>();

        // set container
        slice.transform.parent = transform;
        slice.gameObject.layer = gameObject.layer;

        // set tiling and position
        slice.drawMode = SpriteDrawMode.Tiled;
        slice.transform.position = (Vector3.down * i) * (1f / 32f);

        // assign sprite
        slice.sprite = roadSprites[i % roadSprites.Length];
        slice.sortingOrder = i;
        _roadSlices.Add(slice);
      }

      // reverse list so we iterate from closest to the camera to farthest
      _roadSlices.Reverse();
    }

    public void CreateGrass()
    {
      // The grass needs exactly one slice per road slice, because Update reads _grassSlices[i]
      // using the road's count.
      float totalGrassSlices = camera.orthographicSize * 32f;
      for (int i = 0; i < totalGrassSlices; i++)
      {
        // create new slice
        SpriteRenderer slice = new GameObject("grass (" + i + ")").AddComponent<SpriteRenderer>();

        // set container
        slice.transform.parent = transform;
        slice.gameObject.layer = gameObject.layer;

        // set tiling and position
        slice.drawMode = SpriteDrawMode.Tiled;
        slice.transform.position = (Vector3.down * i) * (1f / 32f);

        // assign sprite
        slice.sprite = whiteSprite;
        slice.color = GetGrassColor((float)i / totalGrassSlices);
        slice.sortingLayerName = "BehindPlayer";
        slice.sortingOrder = i;
        _grassSlices.Add(slice);
      }

      // reverse list so we iterate from closest to the camera to farthest
      _grassSlices.Reverse();
    }

    private void UpdateMechaTransform()
    {
      // this rotation applies a delta x value to the robot, so that when the road curves, it rotates
      // also scales with speed so when he's moving faster, his eyes look where he's going

      // both of these are in the range 1 to -1
      float robotX = xCurve.Evaluate((_progress + _realRobotDistance / 2) % _trackLength / _trackLength);
      float roadX = xCurve.Evaluate((_progress + _realRobotDistance) % _trackLength / _trackLength) - robotX;

      // similar but with the screen pan, so he follows the car
      float cameraX = -robotCamera.transform.position.x * ((float)_realRobotDistance / _roadSlices.Count - 1f) / _maxCameraX; // kinda cheap but whatever 
      mechaKent.transform.rotation = Quaternion.Euler(0, cameraX * viewRotationWeight + roadX * roadRotationWeight, 0);
    }

    private void UpdateInput()
    {
      float steering = _controller.GetAxis("Horizontal");
      // The camera slides sideways at a rate that scales with speed, so the car cannot steer while
      // stopped. The limit is ±_maxCameraX.
      if (steering > .1f && camera.transform.position.x < _maxCameraX)
      {
        carEngine.pitch -=  Mathf.Abs(steering) * .05f;
        camera.transform.position += Vector3.right * Time.deltaTime * (_velocity) * 0.1f;
        carAnimator.SetFloat("Steering", 1f);
      }
      else if (steering < -.1f && camera.transform.position.x > -_maxCameraX)
      {
        carEngine.pitch -= Mathf.Abs(steering) * .05f;
        camera.transform.position += Vector3.left * Time.deltaTime * _velocity * 0.1f;
        carAnimator.SetFloat("Steering", -1f);
      } else
        carAnimator.SetFloat("Steering", 0f);

      if (_controller.GetButton("Fire"))
      {
        // _laserRoutine is cleared at the end of the firing routine, so a new shot can start only
        // after the previous one has finished.
        if (_laserRoutine == null)
        {
          _laserRoutine = FirinMaLazer();
          StartCoroutine(FirinMaLazer());
        }
      }

      if(_controller.GetButtonDown("Pause"))
      {
        UIManager.TogglePauseMenu();
      }
    }

    private void UpdateRobotDistance()
    {
      // The gap shrinks only while the car is faster than maxVelocity * _robotSpeedMultiplier.
      // With the defaults, 50 * 1.25 = 62.5, so the gap closes only while boosting (50 * 1.33 =
      // 66.5) and grows otherwise.
      _realRobotDistance -= (_velocity - (maxVelocity * _robotSpeedMultiplier)) * Time.deltaTime * gainCoefficient;
      var count = _roadSlices.Count - 1;
      _realRobotDistance = Mathf.Clamp(_realRobotDistance, 0f, _roadSlices.Count - 1);
      int t = 85;
      // Volume is 0.66 when the robot is at distance 85, the win threshold, and 0.165 at the
      // farthest slice.
      _robotVolume.volume = (0.25f + (0.75f * -((_realRobotDistance - t) / (count - t) - 1)) ) * 0.66f;
      robotDistance = (int)_realRobotDistance;
    }

    public IEnumerator SpawnTree()
    {
      float treeProgress = 0f;
      SpriteRenderer tree = new GameObject().AddComponent<SpriteRenderer>();
      tree.name = "Tree " + _treeCounter;
      tree.transform.parent = transform;
      tree.sprite = treeSprite;
      // Each new tree gets a lower sort order, so older, nearer trees are drawn over the ones
      // behind them.
      tree.sortingOrder = (int)_trackLength - _treeCounter;

      // set each tree to spawn left or right. this feels icky but ok
      float offset = UnityEngine.Random.value > .5f ? 1 : -1;
      float roadDist = UnityEngine.Random.Range(.5f, 1f);

      while (treeProgress < 1f)
      {
        treeProgress += _velocity / maxVelocity * Time.deltaTime * .5f;
        var t1 = Mathf.Pow(treeProgress, 5);

        // find low
        float lerper = Mathf.Lerp(_roadSlices.Count - 2f, 0f, t1);
        int lower = (int)lerper;

        var low = _roadSlices[lower];
        var high = _roadSlices[lower + 1];
        float lerpOverride = lerper - lower;
        var pos = Vector3.Lerp(low.transform.position, high.transform.position, lerpOverride);
        var size = Mathf.Lerp(low.size.x, high.size.x, lerpOverride);
        pos.x += (size * roadDist * offset);
        tree.transform.position = pos;

        tree.transform.localScale = Vector3.Lerp(Vector3.one * .01f, Vector3.one, t1);
        // Anything farther away than the robot moves to the Decor layer.
        tree.gameObject.layer = robotDistance < lower ? _decor : 0;
        yield return null;
      }

      Destroy(tree.gameObject);
    }

    public IEnumerator SpawnBoost()
    {
      float boostProgress = 0f;
      GameObject boost = Instantiate(boostPrefab);
      boost.name = "Boost";
      boost.transform.parent = transform;
      // This uses the tree counter, not the boost counter, so a boost's sort order matches the
      // most recent tree.
      boost.GetComponent<SpriteRenderer>().sortingOrder = (int)_trackLength - _treeCounter;

      // set each boost to spawn left or right
      float offset = UnityEngine.Random.value > .5f ? .5f : -.5f;
      float roadDist = UnityEngine.Random.Range(.5f, 1f);

      while (boostProgress < 1f)
      {
        boostProgress += _velocity / maxVelocity * Time.deltaTime * .25f;
        var t1 = Mathf.Pow(boostProgress, 5);

        // find low
        float lerper = Mathf.Lerp(_roadSlices.Count - 2, 0, t1);
        int lower = (int)lerper;

        var low = _roadSlices[lower];
        var high = _roadSlices[lower + 1];
        float lerpOverride = lerper - lower;
        var pos = Vector3.Lerp(low.transform.position, high.transform.position, lerpOverride);
        var size = Mathf.Lerp(low.size.x, high.size.x, lerpOverride);
        pos.x += (size * roadDist * offset);
        boost.transform.position = pos;

        boost.transform.localScale = Vector3.Lerp(Vector3.one * .05f, Vector3.one, t1) * 3f;

        boost.gameObject.layer = robotDistance < lower ? _decor : 0;

        // The car is checked only inside a narrow progress window near the camera. A hit sets
        // progress to 1, which ends the loop, so one boost triggers at most once.
        if(boostProgress > .85f && boostProgress < .9f)
        {
          if (Mathf.Abs(pos.x - carAnimator.transform.position.x) < 1.5f)
          {
            boostProgress = 1f;
            StartCoroutine(SpeedBoostSequence());
          }
        }

        yield return null;
      }

      Destroy(boost.gameObject);
    }

    public IEnumerator SpeedBoostSequence()
    {
      _boosting = true;
      // Boosts run as separate coroutines sharing one flag, so an earlier boost ending clears the
      // flag even while a later one is still running.
      yield return new WaitForSeconds(2f);
      _boosting = false;
    }

    public void CarHit()
    {
      StartCoroutine(CarHitSequence());
    }

    private IEnumerator CarHitSequence()
    {
      _lives--;
      UpdateHUD();
      autoAccelerate = false;
      carEngine.Stop();
      AudioManager.PlayClip(carHit);
      if(_lives > 0)
      {
        yield return new WaitForSeconds(1.75f);
        autoAccelerate = true;
        carEngine.Play();
      }
      else
      {
        yield return new WaitForSeconds(.5f);
        LevelController.instance.Respawn();
      }
    }

    public IEnumerator FirinMaLazer()
    {
      AudioManager.PlayClip(laserSound);

      laser.gameObject.SetActive(true);

      float timer = 0f;
      // The shot lasts one beat at the current music BPM. For example, at 120 BPM it lasts 0.5
      // seconds.
      float time = (float)(60d / MusicManager.instance.BPM);
      float distance = Mathf.Abs(laser.transform.position.y - mechaTarget.transform.position.y);

      // yes, 
      // there is a correct way to increment a string and get the next enum,
      // but why,,,
      // im going to crash out. this is good enough
      Vector3 direction;
      // The aim comes from the frame the van is showing, which leans left or right. Any frame not
      // listed fires straight up.
      switch (vanSprite.sprite.name)
      {
        case "van_sheet_0": direction = new Vector3(-.75f, 1f).normalized; break;
        case "van_sheet_1": direction = new Vector3(-.35f, 1f).normalized; break;
        case "van_sheet_3": direction = new Vector3(.35f, 1f).normalized; break;
        case "van_sheet_4": direction = new Vector3(.75f, 1f).normalized; break;
        default: direction = Vector3.up; break;
      }

      Vector3 laserEnd = laser.transform.position + (direction * distance);

      while (timer < time)
      {
        timer += Time.deltaTime;

        // Tween laser through gradient
        Gradient grad = laser.colorGradient;
        float interval = timer / time;
        // Makes a bright band of alpha about 0.1 wide that travels along the line from start to
        // end as the shot progresses.
        GradientAlphaKey[] keys = new GradientAlphaKey[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(0, interval - 0.01f), new GradientAlphaKey(1, interval), new GradientAlphaKey(1, interval + .1f), new GradientAlphaKey(0, interval + .11f), new GradientAlphaKey(0, 1) };
        grad.alphaKeys = keys;
        laser.colorGradient = grad;

        // Tween laser to point
        var vertexCount = 20;
        laser.positionCount = vertexCount;
        Vector3[] arr = new Vector3[vertexCount];
        laserEnd = laser.transform.position + (direction * distance);
        for (int i = 0; i < arr.Length; i++) arr[i] = Vector3.Lerp(laser.transform.position, laserEnd, (float)i / (float)(arr.Length - 1));
        laser.SetPositions(arr);

        yield return null;
      }

      laser.gameObject.SetActive(false);


      // Check whether the laser end hits the target
      Vector3 laserCheck = laserEnd;
      laserCheck.z = 0f;

      // The hit test runs once, at the end of the shot, and uses only the laser's end point.
      if (mechaTarget.OverlapPoint(laserCheck))
      {
        AudioManager.PlayClip(laserHitSound);

        _mechaHealth--;
        StartCoroutine(MechaFlash());
        Debug.Log("MECHA HIT!");

        if (_mechaHealth <= 0)
        {
          StartCoroutine(MechaHealthZero());
        }
      }

      _laserRoutine = null;
    }

    public IEnumerator MechaFlash()
    {
      for(int i = 0; i < 3; i++)
      {
        foreach(Renderer r in _mechaRenderers)
        {
          // Renderer.materials gives per-renderer instances, so these color changes affect only
          // the robot.
          foreach(Material m in r.materials)
          {
            m.SetColor("_OutlineColor", Color.red);
            m.SetColor("_SpecularColor", Color.red);
          }
        }
        yield return new WaitForSeconds(.1f);
        foreach (Renderer r in _mechaRenderers)
        {
          foreach (Material m in r.materials)
          {
            m.SetColor("_OutlineColor", Color.black);
            m.SetColor("_SpecularColor", Color.white);
          }
        }
        yield return new WaitForSeconds(.1f);
      }
    }

    public IEnumerator MechaHealthZero()
    {
      AudioManager.PlayClip(mechaHurtSound);
      // Health is reset to 3 each time it runs out. The damage count lowers the robot's final
      // speed by 0.1 per knockdown, for example to 1.05 after two.
      _mechaHealth = 3;
      _mechaDamage++;
      _robotSpeedMultiplier = 0f;
      mechaKent.speed = 0f;

      float timer = 0f;
      float time = 0.5f;

      while (timer < time)
      {
        timer += Time.deltaTime;

        float interval = timer / time;

        mechaKent.speed = Mathf.Lerp(0, 1, interval);

        // The robot stays faster than the car's top speed until the third knockdown. At that point
        // 1.25 - 0.3 = 0.95, and the gap starts closing without a boost.
        float finalspeed = 1.25f - _mechaDamage * 0.1f;
        _robotSpeedMultiplier = Mathf.Lerp(0, finalspeed, interval);
        yield return null;
      }

      _robotSpeedMultiplier = 1.25f - _mechaDamage * 0.1f;
    }
  }
}
