/*
 * Shows a weapon change by placing the old and new weapon sprites, chosen by each
 * PlayerWeaponType's integer value, and playing a forward or backward swap animation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI
{
    public class WeaponSwapUI : MonoBehaviour
    {
        public Image previousWeapon;
        public Image currentWeapon;
        public Sprite[] weaponSprites;

        private Animator _anim;

        void Awake()
        {
            _anim = GetComponent<Animator>();
        }

        public void SwapWeapon(PlayerWeaponType previous, PlayerWeaponType newType, bool forward = true)
        {
            previousWeapon.sprite = weaponSprites[(int)previous];
            currentWeapon.sprite = weaponSprites[(int)newType];

            // Plays "SwapForward" or "SwapBackward" on the Animator fetched in Awake.
            _anim.Play("Swap" + (forward ? "Forward" : "Backward"));
        }

        // Start is called before the first frame update
        void Start()
        {
        
        }

        // Update is called once per frame
        void Update()
        {
        
        }
    }
}
