/*
 * Makes the level loop horizontally. When the player crosses leftLimit or rightLimit, the player
 * and camera jump by the level length, and listed transforms wrap the same way. A clone camera and
 * its render texture are placed on the far side so the opposite end of the level shows across the
 * seam.
 */
using UnityEngine;

public class HorizontalLevelWrapper : LevelWrapper
{
	public float leftLimit;
	
	public float rightLimit = 28;
	 
	protected override void Update()
	{
		var playerPosition = player.position;
		var cameraPosition = camera.transform.position;
		var cloneCameraPosition = cloneCamera.transform.position;
		var renderTextPosition = renderTexture.transform.position;

 		var levelLength = rightLimit - leftLimit;
		// For example, with limits 0 and 28 the length is 28. A player at 28.5 moves to 0.5, and
		// the camera moves the same amount so the view does not jump.
		if (playerPosition.x > rightLimit)
		{
			playerPosition.x -= levelLength;
			cameraPosition.x -= levelLength;
			// The offset accumulates the opposite shift so the base class can track the camera's
			// unwrapped position.
			_realCameraOffset.x += levelLength;
		}

		if (playerPosition.x < leftLimit)
		{
			playerPosition.x += levelLength;
			cameraPosition.x += levelLength;
			_realCameraOffset.x -= levelLength;
		}

		if (wrappingTransforms)
		{
			// Each wrapped transform shifts by at most one level length per frame.
			foreach (Transform t in wrappingTransforms)
			{
				var p = t.position;
				if (p.x > rightLimit)
				{
					p.x -= levelLength;
				}
				else if(p.x < leftLimit)
				{
					p.x += levelLength;
				}

				t.position = p;
			}
		}

		player.position = playerPosition;
		
		camera.SetPosition(cameraPosition);
		
		var midpoint =  leftLimit + levelLength * 0.5f;
		const float renderTextureOffset = 6.65625f;
		cloneCameraPosition.y = cameraPosition.y;
		renderTextPosition.y = cloneCameraPosition.y;

		// A camera right of centre needs the level's left end mirrored beyond the right limit, and
		// the reverse on the left. Exactly at the midpoint only y is updated.
		if (cameraPosition.x > midpoint)
		{
			cloneCameraPosition.x = leftLimit + renderTextureOffset;
			renderTextPosition.x = rightLimit + renderTextureOffset;
		}
		else if (cameraPosition.x < midpoint)
		{
			cloneCameraPosition.x = rightLimit - renderTextureOffset;
			renderTextPosition.x = leftLimit - renderTextureOffset;
		}

		cloneCamera.position = cloneCameraPosition;
		renderTexture.transform.position = renderTextPosition;
	}

    private void OnDrawGizmosSelected()
    {
	    // Marks both limits at y 0 in the scene view.
	    Extensions.DrawX(new Vector3(rightLimit, 0), 1, Color.cyan);
	    Extensions.DrawX(new Vector3(leftLimit, 0), 1, Color.cyan);
    }
}
