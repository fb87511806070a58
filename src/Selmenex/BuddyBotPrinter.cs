/*
 * Hides a buddy bot until a one-shot print animation ends, then reveals it with its animator and
 * input turned back on.
 */
using UnityEngine;

namespace Selmenex {
public class BuddyBotPrinter : MonoBehaviour
{
    public FakeSELMENEX buddyBot;

    private bool _canPrint = true;

    private Animator _anim;
    
    // Start is called before the first frame update
    void Start()
    {
        if (_canPrint)
        {
            buddyBot.gameObject.SetActive(false);
            buddyBot.GetComponent<Animator>().enabled = false;
            // While printing, the bot is drawn only outside sprite masks.
            buddyBot.fakeSprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            _anim = GetComponent<Animator>();
        }
            
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Print()
    {
        if (_canPrint)
        {
            _anim.SetTrigger("Print");
            _canPrint = false;
        }
    }

    public void EnableBuddyBot()
    {
        buddyBot.gameObject.SetActive(true);
    }

    /// <summary>
    /// The scanner's skip path also reaches this method, so it clears _canPrint itself and Print
    /// can't fire afterwards.
    /// </summary>
    public void FinishPrinting()
    {
        EnableBuddyBot();
        buddyBot.fakeSprite.maskInteraction = SpriteMaskInteraction.None;
        buddyBot.GetComponent<Animator>().enabled = true;
        
        buddyBot.EnableInput();
        
        _canPrint = false;
    }
}
}
