using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Robokent
{
    /// <summary>
    /// Runs the arena shooter: pools lasers, explosions, enemies and allies, spawns each wave and
    /// moves between title, waves and game over. The player, enemies and shots share this object's
    /// local space.
    /// </summary>
    public class Robotkent2084 : MiniGameLogic
    {
        [Header("Linked Objects")]
        public RobokentPlayer player;
        public GameObject title;
        public GameObject level;
        /// <summary>
        /// Shown between waves; the player ignores input while it is active.
        /// </summary>
        public GameObject transition;
        public SpriteNumber scoreNumber;
        public GameObject[] mans;

        [Header("Prefabs")]
        public RobokentLaser laserPrefab;
        public RKSplode splodePrefab;
        public RKSplode allySplodePrefab;
        public RobokentEnemy enemyPrefab;
        public RobokentEnemy allyPrefab;

        public readonly Vector2 min = new Vector2(-2.5f, -2.375f);
        public readonly Vector2 max = new Vector2(2.5f, 2.375f);
        /// <summary>
        /// Spare lives; the game ends when a hit takes this below zero.
        /// </summary>
        public int lives = 2;
        public float speedMod = 1f;
        public int currentLevel { get; private set; } = 1;

        List<RobokentLaser> _lasers = new List<RobokentLaser>();
        List<RKSplode> _splodes = new List<RKSplode>();
        List<RKSplode> _allySplodes = new List<RKSplode>();
        List<RobokentEnemy> _enemies = new List<RobokentEnemy>();
        List<RobokentEnemy> _allies = new List<RobokentEnemy>();
        bool _inputWait;
        bool _levelTransition;
        const int _levelReward = 10;

        Rewired.Player _controller;
        public override string highScoreKey { get => "RobokentHS"; }
        public override int defaultHighScore { get => 10000; }

        protected override void Awake()
        {
            base.Awake();
            _controller = Rewired.ReInput.players.SystemPlayer;
        }

        private void Update()
        {
            for (int i = 0; i < mans.Length; i++)
            {
                mans[i].SetActive(i < lives);
            }

            if (title.activeInHierarchy)
            {
                // _inputWait keeps the press that ended the last game from starting a new one.
                if (!_inputWait && _controller.GetAnyButtonDown())
                {
                    NewGame();
                }
            }
            // A wave is cleared when no enemy is left and the player is not respawning; allies
            // still walking about are lost.
            else if (level.activeInHierarchy && !_levelTransition && !player.respawning && !_enemies.Any(e => e.gameObject.activeInHierarchy))
            {
                _scrapReward += _levelReward;
                currentLevel++;
                StartCoroutine(StartLevel());
            }
        }

        public override void Reset()
        {
            GameOver();
        }

        public void NewGame()
        {
            currentLevel = 1;
            lives = 2;
            _score = 0;
            scoreNumber.SetNumber(_score);
            title.SetActive(false);
            level.SetActive(true);
            // Leaving the game mid-respawn stops the player's coroutine with respawning still set.
            if (player.respawning) player.StartCoroutine(player.Respawn());
            StartCoroutine(StartLevel());
        }

        IEnumerator StartLevel()
        {
            _levelTransition = true;
            ClearArena();
            player.transform.localPosition = Vector3.zero;
            // Each wave is 10% faster and has two more enemies than the last.
            speedMod = 1f + (currentLevel - 1) * 0.1f;
            transition.SetActive(true);
            yield return new WaitForSeconds(1);
            transition.SetActive(false);
            for (int i = 0; i < 4 + currentLevel * 2; i++)
            {
                RobokentEnemy e = GetPooled(_enemies, enemyPrefab);
                // Every other enemy homes on the player; the rest wander.
                e.moveMode = i % 2 == 0 ? RobokentMoveMode.Target : RobokentMoveMode.Random;
                SpawnEnemy(e);
            }
            for (int i = 0; i < 2; i++)
            {
                SpawnEnemy(GetPooled(_allies, allyPrefab));
            }
            _levelTransition = false;
        }

        void SpawnEnemy(RobokentEnemy e)
        {
            Vector3 p;
            // At least one unit from the centre, where the player starts the wave.
            do
            {
                p = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y));
            } while (p.magnitude < 1f);
            e.robokent2084 = this;
            e.transform.localPosition = p;
            e.Spawn();
        }

        void ClearArena()
        {
            foreach (RobokentEnemy e in _enemies.Concat(_allies))
            {
                e.gameObject.SetActive(false);
            }
            foreach (RobokentLaser l in _lasers)
            {
                l.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The pools have no cap, so these never return null.
        /// </summary>
        T GetPooled<T>(List<T> pool, T prefab) where T : Component
        {
            T item = pool.FirstOrDefault(i => !i.gameObject.activeInHierarchy);
            if (item == null)
            {
                item = Instantiate(prefab, transform);
                item.gameObject.SetActive(false);
                pool.Add(item);
            }
            return item;
        }

        public RobokentLaser GetPlayerLaser()
        {
            RobokentLaser laser = GetPooled(_lasers, laserPrefab);
            laser.robokent2084 = this;
            return laser;
        }

        public RKSplode GetSplode()
        {
            return GetPooled(_splodes, splodePrefab);
        }

        public RKSplode GetAllySplode()
        {
            return GetPooled(_allySplodes, allySplodePrefab);
        }

        public void GameOver()
        {
            ClearArena();
            transition.SetActive(false);
            title.SetActive(true);
            level.SetActive(false);
            StartCoroutine(GameOverInputWait());
            CheckHighScore(out int _);
        }

        IEnumerator GameOverInputWait()
        {
            _inputWait = true;
            yield return new WaitForSeconds(1);
            _inputWait = false;
        }

        public void AddPoints(int amount)
        {
            int scoreOld = _score;
            Score(amount);
            // One extra life for each 25000 boundary crossed, up to 5.
            if (_score / 25000 > scoreOld / 25000 && lives < 5)
            {
                lives += 1;
            }
            scoreNumber.SetNumber(_score);
        }

        /// <summary>
        /// Right is (1, 0) and the values turn counter-clockwise; diagonals are (±1, ±1) unless
        /// normalized. None gives zero.
        /// </summary>
        public static Vector3 StickDirToVectorDir(StickDir dir, bool normalize)
        {
            Vector3 v = Vector3.zero;
            switch (dir)
            {
                case StickDir.Right: v = new Vector3(1, 0); break;
                case StickDir.UpRight: v = new Vector3(1, 1); break;
                case StickDir.Up: v = new Vector3(0, 1); break;
                case StickDir.UpLeft: v = new Vector3(-1, 1); break;
                case StickDir.Left: v = new Vector3(-1, 0); break;
                case StickDir.DownLeft: v = new Vector3(-1, -1); break;
                case StickDir.Down: v = new Vector3(0, -1); break;
                case StickDir.DownRight: v = new Vector3(1, -1); break;
            }
            return normalize ? v.normalized : v;
        }
    }
}
