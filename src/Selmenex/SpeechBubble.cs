/*
 * Speech bubble that shows either a line of text or a button prompt sprite, never both. Show
 * deactivates and reactivates the object, and does nothing while time is paused or a cutscene is
 * showing. Hide sets the Animator's Hide trigger, and OnHideFinished deactivates the object.
 * ForceHide does both at once.
 */
using TMPro;
using UnityEngine;

namespace Selmenex
{
    public class SpeechBubble : MonoBehaviour
    {
        Animator _anim;
        public SpriteRenderer buttonImage;
        public TextMesh bubbleText;
        public bool showing;

        void Awake()
        {
            // A bubble not marked as showing starts inactive, and the rest of Awake still runs to
            // cache the Animator.
            if(!showing)
                gameObject.SetActive(false);

            _anim = GetComponent<Animator>();

            if (buttonImage)
            {
                Vector3 pos = buttonImage.transform.localPosition;
                // Moves the button image slightly toward negative z, in front of the bubble along
                // the view axis.
                pos.z = -0.0001f;
                buttonImage.transform.localPosition = pos;
            }
        }

        public void Show(string text = null)
        {
            if (Time.timeScale == 0 || CutsceneController.instance.showing)
            {
                return;
            }
            
            showing = true;
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            // Non-empty text shows the text and hides the button image; null or empty text shows
            // the button image and hides the text.
            if (!string.IsNullOrEmpty(text))
            {
                if (bubbleText)
                {
                    bubbleText.gameObject.SetActive(true);
                    bubbleText.text = text;
                }
                if (buttonImage)
                {
                    buttonImage.enabled = false;
                }
            }
            else
            {
                if (buttonImage)
                {
                    buttonImage.enabled = true;
                }
                if (bubbleText)
                {
                    bubbleText.gameObject.SetActive(false);
                }
            }
        }

        public void Hide()
        {
            showing = false;
            if (_anim)
            {
                _anim.SetTrigger("Hide");
            }
        }

        public void ForceHide()
        {
            Hide();
            OnHideFinished();
        }

        void OnHideFinished()
        {
            gameObject.SetActive(false);
        }
    }

}
