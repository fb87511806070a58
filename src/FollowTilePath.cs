/*
 * Walks this object tile by tile along the occupied cells of a tilemap. At each cell centre it
 * picks a random occupied neighbour among up, down, left and right, excluding the cell it came
 * from. At a dead end it turns back. Targets are tilemap-local and are compared with this object's
 * localPosition, which matches only when its parent space is the tilemap's.
 */
using System;
using System.Collections.Generic;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

public class FollowTilePath : MonoBehaviour
{
	public STETilemap tilemap;
	public float speed = 0.5f;
	private Vector2Int _gridPos;
	private Direction _lastDirection;
	private Vector3 _nextTarget;
	
	private void Start()
	{
		_nextTarget = GetTarget();
	}

	private Vector2 GetTarget()
	{
		//Check If we are on the right path
		_gridPos = TilemapUtils.GetGridPositionInt(tilemap, transform.localPosition);
		// When standing on a tile, snaps to that cell's centre to remove drift before choosing the
		// next step.
		if (tilemap.GetTile(_gridPos.x, _gridPos.y) != null)
		{
			// The snapped position is in world space, while the cell lookup above used
			// localPosition.
			transform.position = TilemapUtils.GetGridWorldPos(tilemap, _gridPos.x, _gridPos.y);
		}

		//Find Path Tile
		var directionals = new List<Direction>();
		directionals.Add(Direction.Up);
		directionals.Add(Direction.Down);
		directionals.Add(Direction.Left);
		directionals.Add(Direction.Right);
		// Excluding the reverse direction prevents back-and-forth jitter at junctions.
		directionals.Remove(_lastDirection.Opposite());


		var dirPaths = new List<Vector3>();
		
		foreach (var d in directionals)
		{
			var p = _gridPos + d.ToVector2Int();

			var tile = tilemap.GetTile(p.x, p.y);
			if (tile != null)
			{
				dirPaths.Add(TilemapUtils.GetGridWorldPos(tilemap, p.x, p.y));
			}
		}

		Vector3 target;
		// No forward neighbour: go back the way it came, even if that cell is empty.
		if (dirPaths.Count == 0)
		{
			var p = _gridPos + _lastDirection.Opposite().ToVector2Int();
			target = TilemapUtils.GetGridWorldPos(tilemap, p.x, p.y);
		}
		else
		{
			// Random.Range with integer arguments excludes the maximum, so any index in the list
			// can be picked.
			target = dirPaths[UnityEngine.Random.Range(0, dirPaths.Count)];
		}

		target = tilemap.transform.InverseTransformPoint(target);
		// The recorded direction is the one excluded as a reverse on the next choice.
		_lastDirection = Extensions.GetCardinalDirection(target - transform.localPosition);
		
		return target;
	}

	private void Update()
	{
		// Exact comparison is reliable because MoveTowards returns the target itself once it is
		// within one step.
		if (transform.localPosition != _nextTarget)
		{
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, _nextTarget, speed * Time.deltaTime);
		}
		else
		{
			_nextTarget = GetTarget();
		}
	}
}
