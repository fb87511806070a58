/*
 * Fakes a receding road by redrawing a 426x240 texture every frame. Each row below the horizon
 * holds a centred slice of the road texture that narrows upward, and the rows sampled from the
 * source are spaced further apart with height to suggest depth. A frame counter shifts the sampled
 * rows so the road appears to scroll. The finished texture is assigned to a RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class FauxRoadTexture2D:MonoBehaviour {
    public Camera camera;
    public RawImage canvas;
    public Texture2D roadTexture;

    BezierCurve _bezierCurve;
    int _progress=0;
    int _stepLength=1000;
    int _sliceOffset;
    int _minRoadWidth=50;
    int _maxRoadWidth=426;

    [SerializeField]
    int _horizonHeight=120;
    float _xCurve;
    float _yCurve;
    float _animProgress;
    Texture2D _road;
    [SerializeField]
    float _zScale=10;
    void Awake() {
        _road=new Texture2D(426,240);
        _road.filterMode=FilterMode.Point;
    }

    [SerializeField]
    float _speed=10;

    public void Update() {
        _progress++;
        // The counter runs from 0 to 1000 and then wraps to 0.
        if(_progress>_stepLength) _progress=0;
        
        if(Input.GetKey(KeyCode.LeftArrow)) {
            if(_xCurve>-1) _xCurve-=Time.deltaTime;
        }
        else if(Input.GetKey(KeyCode.RightArrow)) {
            if(_xCurve<1) _xCurve+=Time.deltaTime;
        }
        _xCurve=Mathf.Clamp(_xCurve,-1,1);

        Color32[] c=new Color32[_road.width*_road.height];
        // Clearing first leaves everything outside the road, and above the horizon, transparent.
        for(int i=0;i<c.Length;i++) c[i]=Color.clear;
        int sliceOffset=(int)(_progress*_speed*roadTexture.height);
        int roadOffset=4;
        int roadRate=4;
        // SetPixels32 rows start at the bottom, so y=0 is the widest row nearest the viewer.
        for(int y=0;y<_horizonHeight;y++) {
            // Width shrinks linearly from 426 to 50. For example, at y=60 of 120 the width is 238
            // and xStart is 94.
            int rWidth=(int)Mathf.Lerp(_maxRoadWidth,_minRoadWidth,y/((float)_horizonHeight));
            int xStart=((_maxRoadWidth-rWidth)/2);
            for(int x=xStart;x<rWidth+xStart;x++) {
                c[x+y*_road.width]=roadTexture.GetPixel((int)((x-xStart)/(float)rWidth*roadTexture.width),roadTexture.height-(int)((y+sliceOffset)*_zScale)%roadTexture.height);
            }
            // The step grows by 4 per row, so the offsets run 0, 4, 12, 24, and these widening
            // gaps give the perspective.
            sliceOffset+=roadRate;
            roadRate+=roadOffset;
        }

        _road.SetPixels32(c);
        _road.Apply();
        canvas.texture=_road;
    }
}
