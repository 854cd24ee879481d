/*
 * Drives the drop pod intro: once the saved inventory load has been attempted, each frame it keeps
 * this object pinned in front of the main camera and updates its text meshes. Meteor and block
 * counters climb toward their totals, with a spinner shown until global stats arrive. When a local
 * player exists, a timer runs the skit: the door opens, build progress is shown, the pod recedes,
 * and at 12 seconds the laser drill and crosshair are handed back and the object destroys itself.
 * All progress lives in instance fields, and the Start lookups by name must succeed before Update
 * uses them.
 */
using UnityEngine;

/// <summary>
/// Handle drop pod skit and animators. 
/// </summary>
public class DropPodScript : MonoBehaviour
{
    /// <summary>
    /// Its rotation script is off from Start until a local player is present, so the lights spin
    /// only while the skit runs.
    /// </summary>
    GameObject WarningLights;

    GameObject OpeningDoor;

    GameObject DroppodText;

    GameObject UserBlockText;

    GameObject GlobalBlockText;

    GameObject GlobalMeteorText;

    /// <summary>
    /// Displayed values that climb by a fixed step each frame until clamped to their real totals.
    /// </summary>
    ulong BlockCountUp = 0;

    ulong GlobalBlockCountUp = 0;

    ulong MeteorCountup = 0;

    public float ZMod = 0;
    public float YMod = 0;
    public float XMod = 0;

    /// <summary>
    /// Not read by this class.
    /// </summary>
    public float YRot = 90;

    /// <summary>
    /// Seconds of skit elapsed, counted only while a local player exists; it selects each phase in
    /// Update.
    /// </summary>
    float UnlockTimer = 0;

    /// <summary>
    /// Frame counter that drives the spinner character shown while stats are pending.
    /// </summary>
    int mnUpdates;


    void Start()
    {
        WarningLights = GameObject.Find("WarningOrangeLights");
        WarningLights.GetComponent<RotateConstantlyScript>().enabled = false;
        OpeningDoor = GameObject.Find("DropPodDoor");
        DroppodText = GameObject.Find("Droppod Text");
        UserBlockText = GameObject.Find("DP UserBlock Text");
        GlobalBlockText = GameObject.Find("DP GlobalBlock Text");
        GlobalMeteorText = GameObject.Find("DP GlobalMeteor Text");
        UserBlockText.GetComponent<TextMesh>().text = "Connecting...";
        GlobalBlockText.GetComponent<TextMesh>().text = "Connecting...";
        GlobalMeteorText.GetComponent<TextMesh>().text = "Analysing...";
    }

    void Update()
    {
        if (PlayerInventory.mbAttemptedLoad == false) //Don't do anything until we've attempted to load saved inventory.
        {
            return;
        }

        if (UnlockTimer > 12) //we're done with this part now. Stop doing stuff.
        {
            return;
        }



        if ((PlayerInventory.mbFirstTimeInSurvival == true) && //Destroy only this dropship in survival!
            (WorldScript.meGameMode == eGameMode.eSurvival))
        {
            GameObject.Destroy(this.gameObject);
        }
        else//do the whole drop ship! Note, we store this object inside the dropship, so if we were to delete the dropship we'd be deleting this anyway.
        {
            GameObject DropShip = GameObject.Find("_DropShip");
            GameObject.Destroy(DropShip);
        }
        mnUpdates += 1;

        string updates = "";
        // Cycles through four characters, changing every 60 frames; for example mnUpdates 130
        // gives 130/60 = 2, so "|".
        if (((mnUpdates / 60) % 4) == 0)
        {
            updates = "-";
        }
        if (((mnUpdates / 60) % 4) == 1)
        {
            updates = "\\";
        }
        if (((mnUpdates / 60) % 4) == 2)
        {
            updates = "|";
        }
        if (((mnUpdates / 60) % 4) == 3)
        {
            updates = "/";
        }
        // The "<=" test still passes once the counter equals its total, so the text keeps being
        // rewritten each frame after it catches up.
        if (MeteorCountup <= (ulong)Achievements.GlobalMeteors) //Dummy up the numbers to always show.
        {
            MeteorCountup += 1750;
            if (MeteorCountup > (ulong)Achievements.GlobalMeteors)
            {
                MeteorCountup = (ulong)Achievements.GlobalMeteors;
            }

            if (PlayerStats.mbGlobalStatsReceivedFromSteam == false)
            {
                GlobalMeteorText.GetComponent<TextMesh>().text = "Analysing..." + updates;
            }
            else
            {
                GlobalMeteorText.GetComponent<TextMesh>().text = "Global Meteors:" + MeteorCountup.ToString("F0");
            }
        }
        if (BlockCountUp <= PlayerStats.TotalBlocksBuilt)
        {
            BlockCountUp += 15000;
            if (BlockCountUp > PlayerStats.TotalBlocksBuilt)
            {
                BlockCountUp = PlayerStats.TotalBlocksBuilt;
            }
            if (PlayerStats.mbGlobalStatsReceivedFromSteam == false)
            {
                UserBlockText.GetComponent<TextMesh>().text = "Connecting..." + updates;
            }
            else
            {
                UserBlockText.GetComponent<TextMesh>().text = "Local Blocks:" + BlockCountUp.ToString("F0");
            }
        }
        if (GlobalBlockCountUp <= (ulong)Achievements.GlobalBlocksBuilt)
        {
            GlobalBlockCountUp += 15000000;
            if (GlobalBlockCountUp > (ulong)Achievements.GlobalBlocksBuilt)
            {
                GlobalBlockCountUp = (ulong)Achievements.GlobalBlocksBuilt;
            }
            if (PlayerStats.mbGlobalStatsReceivedFromSteam == false)
            {
                GlobalBlockText.GetComponent<TextMesh>().text = "Connecting..." + updates;
            }
            else
            {
                ulong count = GlobalBlockCountUp;
                // Above one million the total is shown in millions to one decimal, so 2,500,000
                // reads "Global Blocks:2.5m".
                if (count > 1000000)
                {
                    float m = ((float)count / 1000000f);
                    GlobalBlockText.GetComponent<TextMesh>().text = "Global Blocks:" + m.ToString("F1") + "m";
                }
                else
                {
                    GlobalBlockText.GetComponent<TextMesh>().text = "Global Blocks:" + GlobalBlockCountUp.ToString("F0");
                }
            }
        }

        // Matching the camera's rotation and offsetting along its forward, up and right axes keeps
        // the pod fixed in view, like a HUD element.
        gameObject.transform.rotation = UnityEngine.Camera.main.transform.rotation;

        Vector3 ZPos = UnityEngine.Camera.main.transform.forward;
        ZPos *= ZMod;
        Vector3 YPos = UnityEngine.Camera.main.transform.up;
        YPos *= YMod;
        Vector3 XPos = UnityEngine.Camera.main.transform.right;
        XPos *= XMod;

        gameObject.transform.position = UnityEngine.Camera.main.transform.position + ZPos + YPos + XPos;

        // Default text, replaced below by the baking percentage once the door phase passes 1.5
        // seconds.
        DroppodText.GetComponent<TextMesh>().text = HUDManager.StartStringHack;

        if (WorldScript.instance != null)
        {
            if (WorldScript.instance.localPlayerInstance != null)
            {
                Vector3 cameraRot = WorldScript.instance.localPlayerInstance.playerCamera.transform.localEulerAngles;
                cameraRot *= 0.9f;
                // Zeroing the local angles every frame and halving rotationY keeps the player's
                // view pulled level while the skit plays.
                WorldScript.instance.localPlayerInstance.playerCamera.transform.localEulerAngles = Vector3.zero;
                WorldScript.instance.localPlayerInstance.rotationY *= 0.5f;

                UnlockTimer += Time.deltaTime;
                WarningLights.GetComponent<RotateConstantlyScript>().enabled = true;

                // For the first 1.5 seconds the door slides up one unit per second; after that it
                // slides sideways.
                if (UnlockTimer < 1.5)
                {
                    OpeningDoor.transform.position += OpeningDoor.transform.up * Time.deltaTime;
                }
                else
                {
                    // Ready segments over total segments as a percentage; anything above 99.95 is
                    // forced to 100 so the text ends on "100.00".
                    float reallyCount = ((float)HUDManager.mnReadySegments / (float)HUDManager.mnTotalSegments);
                    reallyCount *= 100;
                    if (reallyCount > 99.95)
                    {
                        reallyCount = 100;
                    }
                    DroppodText.GetComponent<TextMesh>().text = "Baking " + reallyCount.ToString("F2") + "%";

                    OpeningDoor.transform.position += OpeningDoor.transform.right * Time.deltaTime;

                    if (UnlockTimer > 5)
                    {


                        // After 5 seconds the pod moves backward relative to the camera at two
                        // units per second.
                        ZMod -= Time.deltaTime * 2;
                    }

                    // Ending the skit: equip the laser drill, show the crosshair and destroy the
                    // pod. The early return on UnlockTimer > 12 stops any further frame from
                    // repeating this.
                    if (UnlockTimer > 12)
                    {
                        WeaponSelectScript.SetNextWeapon(eWeaponType.eLaserDrill);
                        UIManager.instance.ShowCrossHair();
                        GameObject.Destroy(this.gameObject);
                    }

                }
            }
        }
    }
}
