/*
 * FindChild searches the object itself and all descendants, inactive ones included, and returns
 * the first exact name match, or null if there is none.
 */
using UnityEngine;

public class FindChildren {


	public static GameObject FindChild(GameObject fromGameObject, string withName) {
		
		Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>(true);
		
		foreach(Transform t in ts)     if (t.gameObject.name == withName) return t.gameObject;
		return null;
	}


}
