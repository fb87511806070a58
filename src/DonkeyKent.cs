/*
 * Runs the arcade minigame's flow: a title screen, a between-levels screen, and level prefabs
 * instantiated under this object, plus lives, score, a bonus that counts down, and loops that
 * increase enemy speeds. Submit starts a run and shows the between-levels screen, which calls
 * StartCurrentLevel; StartNextLevel banks the bonus and moves the index on, wrapping to level 0
 * and adding a loop after the last level. ShowHowHigh tears down the current level and goes back
 * to the title when no lives are left. Update also sends the same input to the visual animators
 * each frame.
 */
using UnityEngine;

public class DonkeyKent : MiniGameLogic
{
    public override string highScoreKey
    {
        get
        {
            return "DonkeyKentHS";
        }
    }
    /// <summary>
    /// Used as the high score when none is stored under the key.
    /// </summary>
    public override int defaultHighScore => 10000;

    public GameObject[] levels;
    public DKHowHigh howHigh;
    public GameObject title;
    public AudioSource music;
    public int lives { get; set; }
    public int currentLevelIndex { get; private set; }
    public int loops { get; set; }
    private const int _levelReward = 25;
    public SpriteNumber livesNumber;
    public SpriteNumber scoreNumber;
    public SpriteNumber highScoreNumber;
    public GameObject bonusObject;
    public SpriteNumber bonusNumber;
    public SpriteNumber scorePrefab;

    private float _bonus;
    private GameObject _currentLevel;
    Rewired.Player _controller;

    protected override void Awake()
    {
        base.Awake();
        _controller = Rewired.ReInput.players.GetSystemPlayer();
    }

    private void Start()
    {
        CheckHighScore(out int hs);
        highScoreNumber.SetNumber(hs);
    }

    /// <summary>
    /// Reset goes back to the title state without showing the score, which stays on screen until
    /// the next run starts.
    /// </summary>
    public override void Reset()
    {
        _score = 0;
        lives = 3;
        livesNumber.SetNumber(lives);
        loops = 0;

        if (_currentLevel) Destroy(_currentLevel);
        _currentLevel = null;

        title.SetActive(true);
        music.Stop();
        howHigh.gameObject.SetActive(false);

        CheckHighScore(out int hs);
        highScoreNumber.SetNumber(hs);

        Selmenex.MusicManager.Stop();
    }

    void Update()
    {
        if (_controller.GetButtonDown("Submit"))
        {
            // A new run starts only from the title, with no between-levels screen showing and no
            // level loaded.
            if (!howHigh.isActiveAndEnabled && !_currentLevel)
            {
                lives = 3;
                livesNumber.SetNumber(lives);
                loops = 0;
                _score = 0;
                scoreNumber.SetNumber(_score);
                currentLevelIndex = 0;

                title.SetActive(false);
                ShowHowHigh();
            }
        }

        // The bonus drops by one per second of play and is shown truncated: after 10 s it reads
        // 4990.
        if (!howHigh.isActiveAndEnabled && _currentLevel)
        {
            _bonus -= Time.deltaTime;
            bonusNumber.SetNumber((int)_bonus);
        }

        float horizontal = _controller.GetAxis("Horizontal");

        // Only the horizontal axis gets a dead zone of 0.1; the vertical value is passed on raw.
        if(Mathf.Abs(horizontal) < 0.1f) horizontal = 0.0f;

        float vertical = _controller.GetAxis("Vertical");

        foreach (Animator a in visualAnimators)
        {
            a.SetFloat("Horiz", horizontal);
            a.SetFloat("Vert", vertical);
            a.SetBool("Button1", _controller.GetButton("Jump"));
            a.SetBool("Button2", _controller.GetButton("Fire"));
        }
    }

    /// <summary>
    /// With a level loaded this also ends it; when lives are at zero the run ends on the title, and
    /// the between-levels screen is not shown.
    /// </summary>
    public void ShowHowHigh()
    {
        music.Stop();

        if (_currentLevel)
        {
            Destroy(_currentLevel);

            if (lives <= 0)
            {
                loops = 0;
                title.gameObject.SetActive(true);
                return;
            }
        }

        howHigh.gameObject.SetActive(true);
        bonusObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// The level prefab is placed at this object's origin, so levels are laid out relative to the
    /// cabinet.
    /// </summary>
    public void StartCurrentLevel()
    {
        howHigh.gameObject.SetActive(false);
        bonusObject.gameObject.SetActive(true);
        _currentLevel = Instantiate(levels[currentLevelIndex]);
        _currentLevel.transform.parent = transform;
        _currentLevel.transform.localPosition = Vector3.zero;
        music.Play();
        _bonus = 5000.0f;
    }

    public void StartNextLevel()
    {
        // The bonus left is added to the score, truncated: 4990.6 adds 4990.
        Score((int)_bonus);

        Destroy(_currentLevel);

        // Each cleared level adds 25 to the scrap reward.
        _scrapReward += _levelReward;

        currentLevelIndex += 1;

        // After the last level the index wraps to 0 and loops goes up, which speeds up the
        // conveyors, sparks and gears.
        if (currentLevelIndex >= levels.Length)
        {
            currentLevelIndex = 0;
            loops++;
        }

        music.Stop();
        howHigh.gameObject.SetActive(true);
        bonusObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// Also keeps the high score display current and grants the score achievement when the base
    /// class reports a new high score.
    /// </summary>
    public override bool CheckHighScore(out int highScore)
    {
        bool isHighScore = base.CheckHighScore(out highScore);
        highScoreNumber.SetNumber(highScore);

        if (isHighScore) Selmenex.Achievements.AchievementManager.EarnAchievement(Selmenex.Achievements.AchievementID.ArcadeScore1);
        return isHighScore;
    }

    public override void Score(int amount)
    {
        base.Score(amount);
        scoreNumber.SetNumber(_score);
    }

    /// <summary>
    /// Also spawns a floating number at the given position under this object.
    /// </summary>
    public void Score(int amount, Vector3 position)
    {
        Score(amount);
        SpriteNumber number = Instantiate(scorePrefab, position, Quaternion.identity, transform);
        number.SetNumber(amount);
    }
}
