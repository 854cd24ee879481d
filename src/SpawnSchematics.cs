/*
 * Once at start, spawns a TotalX by TotalZ grid of active SchematicBase copies under this object,
 * spaced GapX and GapZ from its position.
 */
using UnityEngine;

public class SpawnSchematics : MonoBehaviour {

	public GameObject SchematicBase;

	public int TotalX;
	public int TotalZ;

	public int GapX;
	public int GapZ;



	void Start () {
	
		for(int x = 0; x < TotalX; x++)
		{
			for(int z = 0; z < TotalZ; z++)
			{
				GameObject newbase = (GameObject)Instantiate(SchematicBase);
		
				Vector3 pos = this.transform.position;

				// With GapX 2, column x = 3 lands six units along x.
				pos.x += x * GapX;
				pos.z += z * GapZ;

				newbase.transform.position = pos;

				//parent 
				newbase.transform.parent = this.gameObject.transform;

				newbase.SetActive (true);

			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
