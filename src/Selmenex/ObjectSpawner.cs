using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// A component used in levels to spawn a prefab when first entered, and stop spawning the prefab if revisited.
	/// </summary>
	public class ObjectSpawner : MonoBehaviour, ILevelStateObject
	{
		/// <summary>
		/// Object gameID reperesentation.
		/// </summary>
		public int id { get; set; }

		/// <summary>
		/// Object state.
		/// </summary>
		public int state { get; set; } = 1;

		public GameObject prefab;

		/// <summary>
		/// Sets the state of the object. Complied with interface.
		/// </summary>
		/// <param name="active"></param>
		public void SetState(bool active)
		{
			// Changes made through the interface are always saved in the level state.
			SetState(active ? 1 : -1, true);
		}

		GameObject ILevelStateObject.gameObject { get { return gameObject; } }

		/// <summary>
		/// Sets the state of the object to an arbitrary integer, and records that in the current level's save data.
		/// </summary>
		/// <param name="state"></param>
		/// <param name="record"></param>
		public void SetState(int state, bool record)
		{
			this.state = state;
			if (record)
				LevelController.instance.RecordStateObject(this);
		}

		/// <summary>
		/// Spawns the object if the state is active.
		/// </summary>
		public void SpawnObject()
		{
			// Only the active state spawns. The copy gets this object's parent so it lives in the
			// same hierarchy.
			if (state == 1)
				Instantiate(prefab, transform.position, Quaternion.identity, transform.parent);
		}
	}
}
