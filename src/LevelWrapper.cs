/*
 * Makes the level loop vertically. Listed objects that pass y = ±3.25 are moved 7.5 units the
 * other way. A clone camera held at y = 0 feeds a render texture, which sits one loop height above
 * or below the camera to fill the seam. Each time the player wraps, the jump is added to
 * `_realCameraOffset`. LateUpdate adds that offset to the camera position to place a fake camera
 * transform, and gives its negative to every parallax layer, so they behave as if the camera had
 * moved without jumps.
 */
using UnityEngine;
using CreativeSpore.SuperTilemapEditor;
using Selmenex;

public class LevelWrapper : MonoBehaviour
{
    public Transform level;
    public STETilemap caulk;

    public TargetCamera camera;
    public Transform player;
    
    public Transform cloneCamera;
    public Transform renderTexture;

    public Transform wrappingTransforms;

    public Transform fakeCameraTransform;
    protected Vector3 _realCameraOffset;
    protected Selmenex.Decor.ParallaxLayer[] _parallax;

    // Start is called before the first frame update
    void Start()
    {
        if (caulk)
        {
            // A clear tint hides this tilemap while leaving its tiles in place.
            caulk.TintColor = Color.clear;
        }
        _parallax = FindObjectsOfType<Selmenex.Decor.ParallaxLayer>();
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        Vector3 playerPosition = player.position;
        Vector3 cameraPosition = camera.transform.position;
        Vector3 clonePosition = cloneCamera.transform.position;
        Vector3 levelPosition = level.position;
        Vector3 rTexPosition = renderTexture.transform.position;

        if (playerPosition.y > 3.25f)
        {
            playerPosition.y -= 7.5f;
            cameraPosition.y -= 7.5f;
            _realCameraOffset.y += 7.5f;
        }
        if (playerPosition.y < -3.25f)
        {
            playerPosition.y += 7.5f;
            cameraPosition.y += 7.5f;
            _realCameraOffset.y -= 7.5f;
        }

        foreach (Transform t in wrappingTransforms)
        {
            Vector3 tPosition = t.position;
            // Example: a child at y = 4 moves to y = -3.5, and one at y = -3.3 moves to y = 4.2.
            if (tPosition.y > 3.25f)
                tPosition.y -= 7.5f;
            else if (tPosition.y < -3.25f)
                tPosition.y += 7.5f;
            t.position = tPosition;
        }

        player.position = playerPosition;
        camera.SetPosition(cameraPosition);
        clonePosition = cameraPosition;
        clonePosition.y = 0;
        cloneCamera.position = clonePosition;
        rTexPosition.x = clonePosition.x;

        // At exactly y = 0 neither branch runs, so the texture keeps its previous y.
        if (cameraPosition.y > 0)
            rTexPosition.y = 7.5f;
        else if (cameraPosition.y < 0)
            rTexPosition.y = -7.5f;

        renderTexture.transform.position = rTexPosition;
    }

    private void LateUpdate()
    {
        if (fakeCameraTransform)
        {
            // Only runs when a fake camera transform is assigned, and the parallax offsets are
            // also only updated then.
            fakeCameraTransform.position = camera.transform.position + _realCameraOffset;
            foreach (var p in _parallax)
            {
                p.offset = -_realCameraOffset;
            }
        }
    }
}
