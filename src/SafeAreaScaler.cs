/*
 * Removes itself in Awake, so its Update and MatchSafeArea never take effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class SafeAreaScaler:MonoBehaviour {

    RectTransform _rectTransform;
    float _lastSafeArea;
    
    void Awake() {
        Destroy(this);
    }
    void Update() {
        if(_rectTransform) {
        }
    }

    void MatchSafeArea(float safeAreaRatio) {
        if(_rectTransform) {
        }
    }
}
