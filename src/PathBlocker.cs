/*
 * Marks an object's child colliders as solid for pathfinding and fires the refresh callback when
 * it is destroyed.
 */
using System;
using UnityEngine;

public class PathBlocker:MonoBehaviour,IPathFindingSensitive {

	/// <summary>
	/// Counts as active only while the object is active in the hierarchy and this component is
	/// enabled.
	/// </summary>
	public bool active => gameObject.activeInHierarchy && enabled;
	public Action pfTryRefresh { get; set; }
	public Collider2D[] collider2Ds { get; set; }

	public PathfindingModifier modifier => PathfindingModifier.Solid;
	
	void Awake() {
		collider2Ds=GetComponentsInChildren<Collider2D>();
	}

	private void OnDestroy() {
		if(pfTryRefresh!=null) pfTryRefresh();
	}
}
