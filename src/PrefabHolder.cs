/*
 * Holds two prefab references set in the inspector; it has no behaviour.
 */
using UnityEngine;

public class PrefabHolder : MonoBehaviour
{
	public GameObject ARTHERPrefab, HarvesterPrefab;
	
  
}
