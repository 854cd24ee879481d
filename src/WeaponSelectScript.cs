/*
 * Switches between three weapon objects on key presses, keeping the active and requested weapons
 * in static fields so that other code can read or request them. Each Update applies a pending
 * request by deactivating the old object, activating the new one and refreshing the weapon
 * displays. Input is ignored while a text field is being edited or the game is paused.
 */
using UnityEngine;

public class WeaponSelectScript : MonoBehaviour {
	public static eWeaponType meActiveWeapon;
	public static eWeaponType meNextWeapon;
	
	public GameObject LaserDrill;
	public GameObject PaintGun;
	public GameObject WeatherStaff;
	
		
	// Use this for initialization
	void Start () {
		meActiveWeapon = eWeaponType.eNone;
		// The active weapon starts as none, so the first Update sees a difference and runs the
		// switch, which refreshes the displays.
		meNextWeapon = eWeaponType.eLaserDrill;
		
		SetWeaponActive(eWeaponType.ePaintGun,false);
		SetWeaponActive(eWeaponType.eWeatherStaff,false);
		SetWeaponActive(eWeaponType.eLaserDrill,true);
	}
	
	void Update () {
		if (UIManager.mbEditingTextField)
			return;
		
		if (UIManager.GamePaused)
			return;
		
		if(Input.GetKeyDown(KeyCode.X))
		{
			meNextWeapon = eWeaponType.eLaserDrill;
		}
		
		// The weather staff can be picked by key only in creative mode.
		if(WorldScript.meGameMode == eGameMode.eCreative && Input.GetKeyDown(KeyCode.C))
		{
			meNextWeapon = eWeaponType.eWeatherStaff;
		}
		
		if(Input.GetKeyDown(KeyCode.N))
		{
			meNextWeapon = eWeaponType.ePaintGun;
		}
		
		// Requests made through SetNextWeapon are applied here on the next Update.
		if(meNextWeapon != meActiveWeapon)
		{
			SetWeaponActive(meActiveWeapon,false);
			
			SetWeaponActive(meNextWeapon,true);
			
			meActiveWeapon = meNextWeapon;
			
			UIManager.instance.ChangeWeaponRelatedDisplays(meActiveWeapon);
		}
	}	
	
	public static void SetNextWeapon(eWeaponType leType)
	{
		meNextWeapon = leType;
	}
	
	void SetWeaponActive(eWeaponType leType, bool lbActive)
	{
		// None has no object, so switching away from the initial state does nothing here.
		if(leType == eWeaponType.eNone)
			return;
		
		GameObject lObject = null;
		if(leType == eWeaponType.eLaserDrill)
		{
			lObject = LaserDrill;
			if(lbActive)
			{
				UIManager.instance.ShowCrossHair();
			}
		}
		if(leType == eWeaponType.eWeatherStaff)
		{
			lObject = WeatherStaff;
		}
		if(leType == eWeaponType.ePaintGun)
		{
			if(lbActive)
			{
				UIManager.instance.ShowCrossHair();
				
				Achievements.instance.UnlockAchievement(Achievements.eAchievements.eUsePaintGun,false);
			}
			lObject = PaintGun;
		}
		
		// Any other weapon type leaves lObject null when it reaches this call.
		lObject.SetActive(lbActive);
	}
}
