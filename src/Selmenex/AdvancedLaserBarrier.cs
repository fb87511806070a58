/*
 * Stretches a laser sprite, its glow and its collider between two end blocks, and swaps the laser
 * and block visuals when the barrier's active state changes. In the editor, Update keeps the
 * layout matched to the blocks as they are moved. At runtime the layout stays as placed, and only
 * m_SetActive changes the visuals.
 */
using UnityEngine;

namespace Selmenex {
  [ExecuteInEditMode]
  public class AdvancedLaserBarrier : LevelStateObject {
    public SpriteRenderer laser;
    
    public SpriteRenderer laserLight;
    
    public SpriteRenderer[] blocks;
    
    [Tooltip("Sets the barrier's active state to the opposite of the assigned controller")]
    public bool flipInput;

    public Sprite on;
    public Sprite off;

    /// <summary>
    /// Looked up on the laser object the first time RefreshLasers runs, then reused.
    /// </summary>
    BoxCollider2D _laserCollider;

    void Update() {
      if (!Application.isPlaying)
        RefreshLasers();
    }

    public void RefreshLasers() {
      // Needs exactly two blocks. For example, blocks at (0,0) and (0,6) give a laser centred at
      // (0,3) with unchanged rotation and size 1×6, a glow of 4×10 and a collider of 0.13×6.
      if (laser && blocks.Length == 2) {
        Vector3 local = blocks[1].transform.position - blocks[0].transform.position;
        laser.transform.position = Vector3.Lerp(blocks[0].transform.position, blocks[1].transform.position, .5f);
        laser.transform.rotation = Quaternion.FromToRotation(Vector3.up, local.normalized);
        laser.drawMode = SpriteDrawMode.Tiled;
        laser.size = new Vector2(1, local.magnitude);
        if (laserLight) {
          laserLight.transform.position = laser.transform.position;
          laserLight.transform.rotation = laser.transform.rotation;
          laserLight.drawMode = SpriteDrawMode.Sliced;
          laserLight.size = new Vector2(4, local.magnitude + 4);
        }

        if (!_laserCollider)
          _laserCollider = laser.GetComponent<BoxCollider2D>();
        if (_laserCollider)
          _laserCollider.size = new Vector2(0.13f, local.magnitude);
      }
    }
    
    protected override void m_SetActive(bool active)
    {
      base.m_SetActive(active);
      // Uses the _active value left by the base call, not the raw argument.
      laser.gameObject.SetActive(_active);
      if (laserLight) laserLight.gameObject.SetActive(_active);
      foreach (SpriteRenderer block in blocks)
      {
        block.sprite = _active ? on : off;
      }
    }
  }
}
