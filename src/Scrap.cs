using Selmenex;
using Selmenex.UI;
using UnityEngine;

public class Scrap : MonoBehaviour
{
    #region Fields
    public int amount = 1;
    public GameObject spawnOnCollected;

    /// <summary>
    /// -99 is a sentinel meaning the layer has not been looked up yet. It is static, so the lookup
    /// runs once for all scraps.
    /// </summary>
    private static int scrapLayer = -99;
    public Rigidbody2D rigidbody2D;
    private float _lifeTime;
    #endregion

    #region Lifecycle
    void Awake()
    {
        rigidbody2D = GetComponentInParent<Rigidbody2D>();
        if(scrapLayer == -99) scrapLayer = LayerMask.NameToLayer("Scraps");
    }

    private void Update()
    {
        // Lifetime only advances while no dialog panel is showing, so scrap does not vanish during
        // conversations.
        if(!UIManager.instance || !UIManager.instance.dialogPanel || !UIManager.instance.dialogPanel.showing) _lifeTime += Time.deltaTime;
        // After 10 seconds of counted time the scrap removes itself.
        if (_lifeTime > 10f)
        {
            Recycle();
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            OnCollected();
        }
        else if (other.CompareTag("Death"))
        {
            Recycle();
        }
    }

    protected virtual void OnCollected()
    {
        if (spawnOnCollected != null)
        {
            var go = GameObject.Instantiate(spawnOnCollected);
            go.transform.position = transform.position;
        }

        //Add scrap to save file, in current level if in a level, and fire sfx.
        //If level controller exists, and is in a level, add to the current state 
        if (LevelController.instance != null && LevelController.instance.currentState != null)
        {
            //If is the hub, or it's not a core level (A friend's lair level), add to the save slot, not to a level state.
            if (LevelController.instance.currentLevel.isHub || !LevelController.instance.currentLevelIsCore)
            {
                if (SaveGameManager.activeSlot != null)
                {
                    SaveGameManager.activeSlot.scrapCollected += amount;
                }
            }
            //If it is a core level, save in the level state so it doesn't get reset when player dies in the level.
            else
            {
                //If in a level state, save it in the level state. It'll be transfered to the active save data at the end of the level.
                LevelController.instance.currentState.scrapCollected += amount;
            }
        }

        AudioManager.instance.scrapAudio.CollectScrap();
        UIManager.instance.HUD.ShowScrapCollect();
        Recycle();
    }

    /// <summary>
    /// Pooled scrap, meaning a parent body on the Scraps layer, is reset and deactivated so it can
    /// be reused. Anything else is destroyed.
    /// </summary>
    public void Recycle()
    {
        if (rigidbody2D && rigidbody2D.gameObject.layer == scrapLayer)
        {
            rigidbody2D.velocity = Vector2.zero;
            _lifeTime = 0;
            rigidbody2D.gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    #endregion
}
