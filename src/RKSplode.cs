/*
 * Plays a pooled explosion: Spawn places it, restarts its animation, plays a sound and shows it.
 * While visible, it cycles the sprite colour every thirtieth of a second and hides itself when the
 * animation ends.
 */
using UnityEngine;

public class RKSplode:MonoBehaviour {
	[SerializeField] public Color32[] colors;
	[SerializeField] public AudioClip sound;
	SimpleAnimator _simpleAnimator;
	int _colorI;
	SpriteRenderer _spriteRenderer;
	float _flashCounter;

	private void Awake() {
		_simpleAnimator=GetComponent<SimpleAnimator>();
		_spriteRenderer=GetComponent<SpriteRenderer>();
	}

	public void Spawn(Vector3 position) {
		transform.localPosition=position;
        _simpleAnimator.Reset();
        AudioManager.PlayClip(sound);
        gameObject.SetActive(true);
	}

	private void Update() {
		if(_simpleAnimator.finished) gameObject.SetActive(false);
		if(_flashCounter>0) _flashCounter-=Time.deltaTime;
		else {
			_flashCounter=1/30f;
			if(colors!=null&&_spriteRenderer) {
				_spriteRenderer.color=colors[_colorI];
				// The index wraps at 7 whatever the array length.
				_colorI=(_colorI+1)%7;
			}
		}
	}
}
