/*
 * Marks a scene object as a spawnable template and names its type for the manager's prefab table.
 */
using UnityEngine;

public class SpawnableObjectScript : MonoBehaviour {

	public SpawnableObjectEnum spawnableObjectID;

}
