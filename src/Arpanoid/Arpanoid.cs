/*
 * Runs a brick-breaker minigame on top of MiniGameLogic. Update starts a game from the title
 * screen on any button press, and advances to the next level once no destructible brick remains.
 * StartLevel turns a blueprint texture into a grid of bricks, one per visible pixel, and then
 * respawns the ball. ArpanoidBall drives play from the other side: it calls AddPoints on broken
 * bricks, decrements lives and calls GameOver, which returns to the title and ignores presses
 * there for one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Arpanoid
{
    public class Arpanoid : MiniGameLogic
    {
        /// <summary>
        /// Play-area bounds; in the shown code only the x components are read, by ArpanoidPlayer,
        /// to clamp the paddle.
        /// </summary>
        public readonly Vector2 min = new Vector2(-2.2f, -2.375f);
        public readonly Vector2 max = new Vector2(2.2f, 2.375f);
        public int lives = 3;
        
        public Sprite[] levelBGs;
        /// <summary>
        /// Each texture is one brick layout; StartLevel picks one by currentLevel modulo the array
        /// length, so levels repeat after the last.
        /// </summary>
        public Texture2D[] levelBlueprints;

        [Header("Linked Objects")]
        public ArpanoidPlayer player;
        public ArpanoidBall ball;

        public GameObject title;
        public GameObject level;
        public SpriteRenderer levelBG;

        public SpriteNumber scoreNumber;
        public GameObject[] mans;
        public ArpanoidBrick brickPrefab;
        public TextMeshPro highScoreNumber;

        private Player _controller;
        /// <summary>
        /// Bricks placed by StartLevel; destroyed ones compare equal to null under Unity's object
        /// equality and are pruned in Update.
        /// </summary>
        private List<ArpanoidBrick> _bricks = new List<ArpanoidBrick>();
        private bool _inputWait = false;

        private const int _levelReward = 25; // Scrap for completing a level

        public override string highScoreKey => "ArpanoidHS";
        public override int defaultHighScore => 10000;
        public int currentLevel { get; private set; }

        private void Start()
        {
            _controller = ReInput.players.SystemPlayer;

            var hs = SaveGameManager.GetInt(highScoreKey);
            // A stored value of 0 is treated as no high score yet and replaced with 10000.
            if (hs == 0)
            {
                hs = 10000;
                SaveGameManager.SetInt(highScoreKey, hs);
            }

            // D8 pads to eight digits, so 10000 shows as 00010000.
            highScoreNumber.text = hs.ToString("D8");
        }

        private void Update()
        {
            for (var i = 0; i < mans.Length; i++)
            {
                mans[i].SetActive(i < lives);
            }
            
            if (title.activeInHierarchy)
            {
                if(!_inputWait && _controller.GetAnyButtonDown())
                    NewGame();
            }
            else if (level.activeInHierarchy)
            {
                _bricks.RemoveAll(b => !b); // Cleanup
                // Black bricks are invincible, so a level counts as cleared once only those are
                // left; each clear adds 25 scrap and builds the next layout.
                if (_bricks.Count == 0 || _bricks.All(b => b.invincible))
                {
                    currentLevel++;
                    _scrapReward += _levelReward;
                    StartLevel();
                }
            }
        }
        
        public void NewGame()
        {
            currentLevel = 0;
            lives = 2;
            _score = 0;
            scoreNumber.SetNumber(_score);
            
            title.SetActive(false);
            level.SetActive(true);
            
            StartLevel();
        }

        public override void Reset()
        {
            GameOver();
        }

        public void GameOver()
        {
            currentLevel = 1;
            CheckHighScore(out var hs);
            highScoreNumber.text = hs.ToString("D8");
            
            title.SetActive(true);
            level.gameObject.SetActive(false);
            StartCoroutine(GameOverInputWait());
        }

        private IEnumerator GameOverInputWait()
        {
            _inputWait = true;
            yield return new WaitForSeconds(1);
            _inputWait = false;
        }

        public void AddPoints(int amount)
        {
            var oldScore = _score;
            Score(amount);
            // Integer division counts 25000-point thresholds: going from 24900 to 25100 moves 0 to
            // 1 and grants a life. An award crossing two thresholds still grants only one, and
            // none is added once lives reaches 5.
            if (_score / 25000 > oldScore / 25000 && lives < 5)
            {
                lives++;
            }
            scoreNumber.SetNumber(_score);
        }
        public void StartLevel()
        {
            // Remove Existing bricks
            foreach (var b in _bricks)
            {
                Destroy(b.gameObject);
            }
            _bricks.Clear();
            
            // Generate level
            if (levelBlueprints.Length == 0)
                throw new Exception("No Levels Dumbass!");
            
            // With three blueprints, currentLevel 4 uses index 1; backgrounds loop the same way.
            var levelIndex = currentLevel % levelBlueprints.Length;
           
            var texture = levelBlueprints[levelIndex];

            // Pick Background, also looping
            var bgIndex = currentLevel % levelBGs.Length;
            levelBG.sprite = levelBGs[bgIndex];

            // Unity returns pixels row by row from the bottom-left, so y counts rows upward from
            // this object's height.
            var pixels = texture.GetPixels();
            var size = new Vector2(.375f, .1875f);
            var textureWidth = texture.width * size.x;

            var x = 0;
            var y = 0;
            // Centres the grid on this object: a 12-pixel-wide texture spans 4.5 units, so the
            // first brick sits at -2.0625 and the last at +2.0625.
            var startingPoint = transform.position + new Vector3((textureWidth - size.x) * -.5f, 0);
            foreach (var pixel in pixels)
            {
                if (pixel.a != 0)
                {
                    var position = startingPoint + new Vector3(x * size.x, y * size.y);
                    var brickInstantiated = Instantiate(brickPrefab, position, Quaternion.identity, transform);
                    
                    // Brick is white
                    if (pixel == Color.white)
                        brickInstantiated.SetBrick(2, pixel);
                    // Brick is Black, Indestructible
                    else if(pixel == Color.black)
                        brickInstantiated.SetBrick(1, pixel, true);
                    // Any other colour
                    else 
                        brickInstantiated.SetBrick(1, pixel);
                    
                    _bricks.Add(brickInstantiated);
                }
                
                x++;
                if (x > texture.width-1)
                {
                    x = 0;
                    y++;
                }
            }
            ball.Respawn();
        }
    }
}
