using UnityEngine;

/// <summary>
/// Works out the air temperature at the player from the weather value, raised by any torch within
/// 16 units.
/// </summary>
public class SurvivalLocalTemperature : MonoBehaviour {

	public static float LocalTemperature;
	private TorchLightEntity[] maTorches;
	private int mnUpdates;

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Searching the scene for torches is costly, so the list is refreshed only every 60
		// updates; torches destroyed in between show as null.
		if(mnUpdates % 60 == 0) {
			maTorches = (TorchLightEntity[])FindObjectsOfType(typeof(TorchLightEntity));
		}
		//Too expensive to do 60*8 torch checks per frame?
		if(mnUpdates % 3 == 0) {
			LocalTemperature = SurvivalWeatherManager.mrCalculatedTemp;
			
			Vector3 lLocalPos = WorldScript.instance.localPlayerInstance.transform.position;		
			
			//Include fires / flames / light sources in the local air temperature change
			float lrRadSquared = 256f;
			float lrMaxTorchTemp = 230f;
			
			for(int lnTorch = 0; lnTorch < maTorches.Length; lnTorch ++) {
				if(maTorches[lnTorch] == null) {
					continue;
				}
				Vector3 lLightPos = maTorches[lnTorch].transform.position;
				float lrDist = (lLocalPos - lLightPos).sqrMagnitude;
				if(lrDist > lrRadSquared) {
					continue;
				}
				// Inverse of the squared distance, capped at 1 so a torch closer than 1 unit
				// cannot push past 200.
				lrDist = 1f / lrDist;
				if(lrDist > 1f) {
					lrDist = 1f;
				}
				
				// At 1 unit this gives 200; at 4 units (16 squared) about -16, so only close
				// torches beat the weather value.
				float lrTorchTemp = (lrMaxTorchTemp * lrDist) - 30f; 
				if(lrTorchTemp > SurvivalLocalTemperature.LocalTemperature) {
					SurvivalLocalTemperature.LocalTemperature = lrTorchTemp;
				}
				
			}
		}
		mnUpdates ++;
	}
}
