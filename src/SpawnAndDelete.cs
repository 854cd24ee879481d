using UnityEngine;

public class SpawnAndDelete : MonoBehaviour {

	public Transform SpawnPos;
	public GameObject SpawnObject;

	public int Rate;

	public int Total;

	//updates
	private int mnUpdates;
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		mnUpdates ++; // count the number of updates that have happened
		
		// Spawns on frames where the count divides evenly by Rate, so Rate 30 gives frames 30, 60,
		// 90. Rate 0 throws. The check runs while Total is 0, so Total+1 copies appear.
		if(Total >= 0 &&  mnUpdates % Rate == 0)//Using the moduols %, this is so we can ensure a perfect time between functions
		{
			//Decrease Total
			Total -= 1;
			
			//Spawn Base
			Vector3 SPos = SpawnPos.position;

			GameObject g = (GameObject)Instantiate(SpawnObject, SPos, SpawnObject.transform.rotation);
			//Make parent the parent of this gameobject
			g.transform.parent = this.gameObject.transform.parent;
			//Set it active
			g.SetActive(true);
			
		}
	}
}
