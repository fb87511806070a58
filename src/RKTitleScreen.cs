/*
 * Animates a row of logo sprites. SetColors assigns rotating colours, and each 1/48 second a white
 * highlight steps to the previous logo, wrapping from the first logo to the last, while the colour
 * that logo had is restored.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RKTitleScreen:MonoBehaviour {
	public SpriteRenderer[] arpaLogos;
	public Color32[] colors;

	float _colorTimer;
	int _cOffset;
	int _whiteIndex;
	Color _lastColor;

	void Start() {
		_whiteIndex=arpaLogos.Length-1;
	}

	private void LateUpdate() {
		if(_colorTimer>0) _colorTimer-=Time.deltaTime;
		else {
			_colorTimer=(1/48f);
			// Restores the colour saved before this logo was turned white.
			arpaLogos[_whiteIndex].color=_lastColor;
			_whiteIndex--;
			if(_whiteIndex<0) _whiteIndex=arpaLogos.Length-1;
			_lastColor=arpaLogos[_whiteIndex].color;
			arpaLogos[_whiteIndex].color=Color.white;
		}
	}

	public void SetColors() {
		for(int i=0;i<arpaLogos.Length;i++) {
			// For example, with 5 logos, 3 colours and offset 0, logos 0 to 2 get colours 2, 1 and
			// 0.
			int cIndex=(arpaLogos.Length-i+_cOffset)%colors.Length;
			arpaLogos[i].color=colors[cIndex];
		}
		// Saves the new colour of the highlighted logo so the next step restores that colour and
		// not the old one.
		_lastColor=arpaLogos[_whiteIndex].color;
		_cOffset++;
		if(_cOffset>colors.Length) _cOffset=0;
	}
}
