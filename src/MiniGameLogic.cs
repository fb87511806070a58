/*
 * Base class for a mini game. Subclasses supply the save key, a default high score and a reset.
 * Scores build up in `_score`, and any new best is saved right away. The scrap reward is read
 * through a virtual getter so subclasses can change it.
 */
using UnityEngine;

public abstract class MiniGameLogic : MonoBehaviour
{
    public string titleString;
    public Animator[] visualAnimators;

    protected int _score;
    protected int _scrapReward;

    public abstract string highScoreKey { get; }
    public abstract int defaultHighScore { get; }

    public abstract void Reset();

    protected virtual void Awake()
    {
        // Seeds the saved best with the default, so a fresh save starts at the default rather than
        // below it.
        if (SaveGameManager.GetInt(highScoreKey) < defaultHighScore)
        {
            SaveGameManager.SetInt(highScoreKey, defaultHighScore);
        }
    }

    public virtual void Score(int amount)
    {
        _score += amount;
        CheckHighScore(out _);
    }

    public virtual bool CheckHighScore(out int highScore)
    {
        highScore = SaveGameManager.GetInt(highScoreKey);
        // Only a strictly higher score counts: with a saved 100, scoring 100 returns false, while
        // 101 saves 101 and returns true.
        if (_score > highScore)
        {
            highScore = _score;
            SaveGameManager.SetInt(highScoreKey, highScore);
            return true;
        }
        else
            return false;
    }

    public virtual int GetScrapReward()
    {
        return _scrapReward;
    }
}
