/*
 * On the 60th Update, turns every scene renderer that is not in a static batch red and logs how
 * many renderers were found.
 */
using UnityEngine;

public class MarkNonStaticBatchAsRed : MonoBehaviour {
	private int mnUpdates	= 0;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		mnUpdates++;
		// The counter keeps rising past 60, so this runs only once.
		if(mnUpdates	== 60) {
			Renderer[] laRenderer	= FindObjectsOfType(typeof(Renderer)) as Renderer[];
			Debug.Log("Found " + laRenderer.Length + " renderers");
			for(int lnRenderer = 0; lnRenderer < laRenderer.Length; lnRenderer++) {
				if(laRenderer[lnRenderer].isPartOfStaticBatch	== false) {
					laRenderer[lnRenderer].material.color	= Color.red;
				}
			}
		}
	}
}
