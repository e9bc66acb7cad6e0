using UnityEngine;

public interface ISpawner {
	/// <summary>
	/// Called for each object the spawner's animation spawns or reuses.
	/// </summary>
	void OnSpawn(GameObject go);
}
