/*
 * Mirrors the selected hub's state in the panel each frame: suit and hub power bars, a fill sprite
 * for the material being burned, and a status label. The burn and exit buttons reach the panel
 * through the static instance set in Start. mSelectedHub must be assigned elsewhere before Update
 * can show anything.
 */
using UnityEngine;

public class CentralPowerHubPanelScript : MonoBehaviour 
{
	private UISprite HubPowerBar;
	private UISprite SuitPowerBar;
	private UILabel CPHLabel;
	private UISprite ResourceSprite;
	
	public CentralPowerHub mSelectedHub;
	
	public static CentralPowerHubPanelScript instance;
	
	// Use this for initialization
	void Start()
	{
		instance = this;
		// GameObject.Find returns only active objects, so these named UI elements must exist and
		// be active when Start runs.
		HubPowerBar = GameObject.Find("Hub_Power_Level").GetComponent<UISprite>();
		SuitPowerBar = GameObject.Find("Suit_Power_Level").GetComponent<UISprite>();
		CPHLabel = GameObject.Find("CPH_InfoLabel").GetComponent<UILabel>();
		ResourceSprite = GameObject.Find("ResourceSprite").GetComponent<UISprite>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (mSelectedHub == null)
		{
			Debug.LogError("CentralPowerHubPanelScript not linked against CentralPowerHub?");
			return;
		}

		SuitPowerBar.fillAmount = SurvivalPowerPanel.mrNormalisedPower;
		HubPowerBar.fillAmount = mSelectedHub.mrNormalisedPower;
		
		// The sprite image changes only while consumption is above 0.95, while its fill tracks
		// consumption every frame.
		if (mSelectedHub.mrNormalisedMaterialConsumption > 0.95f)
		{
			ResourceSprite.spriteName = mSelectedHub.ConsumableName;
		}
		
		ResourceSprite.fillAmount = mSelectedHub.mrNormalisedMaterialConsumption;
		
		if (mSelectedHub.mrTimeLeftToConsumeMaterial <= 0)
		{
			CPHLabel.text = "Need resources in attached Storage Hopper";
		} else
		{
			CPHLabel.text = mSelectedHub.ConsumableName + ":" + mSelectedHub.mrCaloriesLeftToConsume.ToString("F2") + " joules";
		}
	}
}
