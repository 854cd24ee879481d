/*
 * Controls the local player in survival mode: the death/respawn cycle, a one-time guidance hint,
 * and the ore ping scanner. Awake publishes the singleton, which the hazard panel uses to call
 * Die. Once the world reports the player spawned, the spawn cell is stored, and a finished death
 * countdown teleports there and resets both survival panels. Pressing M pays a ping cost straight
 * out of SurvivalPowerPanel.mrSuitPower and starts a scan. Update then advances the scan 128
 * positions per frame through UpdatePing, which places a marker at each matching block until too
 * many have been found.
 */
using UnityEngine;

public class SurvivalPlayerScript : MonoBehaviour {
    private long mSpawnX;

    private long mSpawnY;

    private long mSpawnZ;

    private bool mbInited;

    private GameObject mPingObj;

    private GameObject mPingSphere;

    private ParticleSystem mDigiStruct;

    public Material PingMaterial;

    public static SurvivalPlayerScript instance;

    private bool mbShoppingListConfigured;

    private float mrDeathTimer;

    private bool mbMachinePing;

    private bool mbAirPing;

    private bool mbDoingPing;

    private int mnPingX;

    private int mnPingY;

    private int mnRad;

    /// <summary>
    /// Limits on how far the scan reaches along each axis; positions whose z offset falls outside
    /// ±maxRadius are skipped.
    /// </summary>
    private int maxRadius = 64;

    private int maxx;

    private int maxy;

    private int mnRadGrowRate = 4;

    private int mnFound;

    /// <summary>
    /// The scan stops at the hit after this count is exceeded, so at most mnMaxFind + 1 markers are
    /// placed.
    /// </summary>
    private int mnMaxFind = 64;

    private GameObject lDebugParticle;

    /// <summary>
    /// The singleton is set in Awake so that it exists before the panels' Update can call Die.
    /// </summary>
    private void Awake() {
        instance = this;
    }

    private void Start() {
        base.gameObject.AddComponent<SurvivalGrapplingHook>();
        this.mPingObj = GameObject.Find("OrePing");
        // The ping marker, ping sphere and meteorite are scene templates. They are hidden here,
        // and the clones made from them are activated.
        this.mPingObj.SetActive(false);
        this.mPingObj.GetComponent<MeshRenderer>().material.SetColor("Text Color", Color.green);
        this.mPingSphere = GameObject.Find("OreSphere");
        this.mPingSphere.SetActive(false);
        GameObject item = GameObject.Find("Meteorite");
        item.SetActive(false);
    }

    private void Update() {
        // While the countdown runs, 40 particles are emitted each frame. When it reaches zero, the
        // player is teleported to the stored spawn cell, the suit temperature and power are
        // restored, and the rest of that frame is skipped.
        if (this.mrDeathTimer > 0f) {
            this.mDigiStruct.Emit(40);
            this.mrDeathTimer -= Time.deltaTime;
            if (this.mrDeathTimer <= 0f) {
                Achievements.instance.UnlockAchievement(Achievements.eAchievements.eSurviveDeath, false);
                base.gameObject.GetComponent<LocalPlayerScript>().Teleport(this.mSpawnX, this.mSpawnY, this.mSpawnZ);
                SurvivalHazardPanel.instance.Reset();
                SurvivalPowerPanel.instance.Reset();
                this.mrDeathTimer = 0f;
                return;
            }
        }
        // The spawn cell is captured only once, on the first frame the world reports the player
        // spawned; later deaths always return here.
        if (!this.mbInited && WorldScript.instance.mbPlayerSpawned) {
            this.mbInited = true;
            LocalPlayerScript lScript = base.gameObject.GetComponent<LocalPlayerScript>();
            this.mSpawnX = lScript.mWorldX;
            this.mSpawnY = lScript.mWorldY;
            this.mSpawnZ = lScript.mWorldZ;
            this.mDigiStruct = GameObject.Find("Player Digistruct").particleSystem;
            if (this.mDigiStruct == null) {
                Debug.LogError("Missing mDigiStruct!");
            }
        }
        // Runs once, as soon as user data is available. It logs progress and shows a 12-second
        // hint for the first unmet milestone, then returns, so that frame ignores ping input.
        if (Steamworks.ObtainedUserData && !this.mbShoppingListConfigured) {
            this.mbShoppingListConfigured = true;
            if (!Achievements.instance.IsAchievementUnlocked(Achievements.eAchievements.eSurvive)) {
                Debug.LogWarning("User has never been in survival?");
            }
            else {
                Debug.LogWarning("User is returning to survival!");
            }
            if (!Achievements.instance.IsAchievementUnlocked(Achievements.eAchievements.eExtractedOre)) {
                Debug.LogWarning("User has never placed an ore extractor");
                UIManager.instance.SetInfoText("You need to locate an Ore seam\nthen place an Ore Extractor next to it!\nYou will need to supply power to the Extractor\nthen return Ore to the Smelter for processing\n", 12f);
            }
            else if (!Achievements.instance.IsAchievementUnlocked(Achievements.eAchievements.eSolarMK2)) {
                Debug.LogWarning("User's next task is to craft the solar panel");
                UIManager.instance.SetInfoText("You need to craft a Solar Cell upgrade for your suit.\nYou will need 16 copper bars for this\nAvailable in NEXT Patch!\nStop playing the game so fast ;)\n", 12f);
            }
            return;
        }
        // Plain M is an ore ping: cost 64, radius step 4, starting at radius 0. Ctrl+M is a
        // machine ping: cost 16, step 1, starting at radius 1. Shift starts an air ping at radius
        // 16. Ctrl+Shift still scans for machines, because the machine radius overrides 16 and
        // UpdatePing tests the machine flag first.
        if (Input.GetKeyDown(KeyCode.M)) {
            this.mnRadGrowRate = 4;
            float lrPingCost = 64f;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                this.mnRadGrowRate = 1;
                this.mbMachinePing = true;
                lrPingCost = 16;
            }
            else {
                this.mbMachinePing = false;
            }
            
            // Power must strictly exceed the cost. With exactly 64 left, an ore ping is refused.
            if(SurvivalPowerPanel.mrSuitPower > lrPingCost)
            {
                // Restarting resets the position and hit count, so a new ping abandons any scan
                // still in progress.
                this.mnPingX = 0;
                this.mnPingY = 0;
                this.mnRad = 0;
                this.mbDoingPing = true;
                this.mnFound = 0;
                AudioHUDManager.instance.PlayerOrePing();
                //Special ping
                this.mbAirPing = false;
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))//Air
                {
                    this.mbAirPing = true;
                    this.mnRad = 16;
                }
                if (this.mbMachinePing) {
                    this.mnRad = 1;
                    Debug.LogWarning("Machine ping!");
                }

                SurvivalPowerPanel.mrSuitPower -= lrPingCost;

                Vector3 pingStartPos = WorldScript.instance.localPlayerInstance.transform.position;

                GameObject lOreSphere = (GameObject)GameObject.Instantiate(this.mPingSphere, pingStartPos, Quaternion.identity);
                lOreSphere.SetActive(true);

                GrowConstantly lOreGrow = lOreSphere.GetComponent<GrowConstantly>();
                lOreGrow.mbWaitingForTrigger = false;
            }
        }
        if (this.mbDoingPing) {
            // Each frame advances 128 positions, which spreads a large scan over many frames.
            for (int pingNumber = 0; pingNumber < 128; pingNumber++) {
                this.UpdatePing();
            }
        }

        
    }

    /// <summary>
    /// Starts a five-second countdown only if none is running, so repeated calls do not postpone
    /// respawn.
    /// </summary>
    public void Die() {
        if (this.mrDeathTimer <= 0f) {
            this.mrDeathTimer = 5f;
        }
    }

    /// <summary>
    /// One step of the scan. For the current (x, y), z is whatever remains of the radius after |x|
    /// and |y|, and both +z and -z are checked. The x/y cursor then advances, and the radius grows
    /// once x passes its bound.
    /// </summary>
    private void UpdatePing() {
        if (this.lDebugParticle == null) {
            this.lDebugParticle = GameObject.Find("DebugParticles");
        }
        int lnRad = this.mnRad;
        int lnX = this.mnPingX;
        int lnY = this.mnPingY;
        bool lbValidPosition = true;
        int lnAbs = Mathf.Abs(lnX);
        // Despite its name, lnXMax bounds y, and lnYMax bounds x. Both are capped at maxRadius.
        int lnXMax = lnRad - lnAbs >= maxRadius ? maxRadius : lnRad - lnAbs;
        int lnYMax = lnRad >= maxRadius ? maxRadius : lnRad;
        // For radius 3 at x=1, y=1, z is 1. Cells (1,1,1) and (1,1,-1) are checked, each three
        // steps from the player by |x|+|y|+|z|.
        int lnZ = lnRad - lnAbs - Mathf.Abs(lnY);
        if (lnZ < -maxRadius || lnZ > maxRadius) {
            lbValidPosition = false;
        }
        if (lbValidPosition) {
            // The block lookup uses the player's world cell, while markers are placed from the
            // transform position. Both are offset by the same (x, y, z).
            long lnCheckX = WorldScript.instance.localPlayerInstance.mWorldX + lnX;
            long lnCheckY = WorldScript.instance.localPlayerInstance.mWorldY + lnY;
            long lnCheckZ = WorldScript.instance.localPlayerInstance.mWorldZ + lnZ;
            ushort lType = WorldScript.instance.GetCube(lnCheckX, lnCheckY, lnCheckZ);
            bool lbHit = false;
            // A machine ping matches a fixed set of block type ids. Otherwise, an air ping matches
            // type 1 and an ore ping matches whatever BuildPermissionScript.IsResource accepts.
            if (this.mbMachinePing) {
                if (lType == 520) {
                    lbHit = true;
                }
                if (lType == 505) {
                    lbHit = true;
                }
                if (lType == 504) {
                    lbHit = true;
                }
                if (lType == 503) {
                    lbHit = true;
                }
                if (lType == 502) {
                    lbHit = true;
                }
                if (lType == 20) {
                    lbHit = true;
                }
                if (lType == 506) {
                    lbHit = true;
                }
                if (lType == 507) {
                    lbHit = true;
                }
                if (lType == 508) {
                    lbHit = true;
                }
                if (lType == 509) {
                    lbHit = true;
                }
                if (lType == 510) {
                    lbHit = true;
                }
                if (lType == 511) {
                    lbHit = true;
                }
                if (lType == 512) {
                    lbHit = true;
                }
            }
            else {
                if (this.mbAirPing && lType == 1) {
                    lbHit = true;
                }
                if (!this.mbAirPing && BuildPermissionScript.IsResource(lType)) {
                    lbHit = true;
                }
            }
            if (lbHit) {
                Vector3 lLocation = WorldScript.instance.localPlayerInstance.transform.position + new Vector3(lnX, lnY, lnZ);
                // The marker is raised half a unit on y from the offset position.
                lLocation += new Vector3(-0f, 0.5f, -0f);
                GameObject oreMarker = (GameObject)GameObject.Instantiate(this.mPingObj, lLocation, Quaternion.identity);
                oreMarker.SetActive(true);
                ShrinkAndDestroy shrinkScript = oreMarker.GetComponent<ShrinkAndDestroy>();
                shrinkScript.mbWaitingForTrigger = false;
                AudioHUDManager.instance.PlayerOreFound();
                this.mnFound++;
                // This is the only place the scan is switched off. Without enough hits, it keeps
                // stepping and growing the radius each frame.
                if (this.mnFound > this.mnMaxFind) {
                    this.mbDoingPing = false;
                }
            }
            // The mirror cell at -z is checked only when z is non-zero, so cells with z=0 are not
            // counted twice.
            if (lnZ != 0) {
                lnCheckZ = WorldScript.instance.localPlayerInstance.mWorldZ - lnZ;
                lType = WorldScript.instance.GetCube(lnCheckX, lnCheckY, lnCheckZ);
                lbHit = false;
                if (this.mbMachinePing) {
                    if (lType == 520) {
                        lbHit = true;
                    }
                    if (lType == 505) {
                        lbHit = true;
                    }
                    if (lType == 504) {
                        lbHit = true;
                    }
                    if (lType == 503) {
                        lbHit = true;
                    }
                    if (lType == 502) {
                        lbHit = true;
                    }
                    if (lType == 20) {
                        lbHit = true;
                    }
                    if (lType == 506) {
                        lbHit = true;
                    }
                    if (lType == 507) {
                        lbHit = true;
                    }
                    if (lType == 508) {
                        lbHit = true;
                    }
                    if (lType == 509) {
                        lbHit = true;
                    }
                    if (lType == 510) {
                        lbHit = true;
                    }
                    if (lType == 511) {
                        lbHit = true;
                    }
                    if (lType == 512) {
                        lbHit = true;
                    }
                }
                else {
                    if (this.mbAirPing && lType == 1) {
                        lbHit = true;
                    }
                    if (!this.mbAirPing && BuildPermissionScript.IsResource(lType)) {
                        lbHit = true;
                    }
                }
                if (lbHit) {
                    Vector3 lLocation2 = WorldScript.instance.localPlayerInstance.transform.position + new Vector3(lnX, lnY, -lnZ);
                    lLocation2 += new Vector3(-0f, 0.5f, -0f);
                    GameObject oreMarker2 = (GameObject)GameObject.Instantiate(this.mPingObj, lLocation2, Quaternion.identity);
                    oreMarker2.SetActive(true);
                    ShrinkAndDestroy shrinkScript2 = oreMarker2.GetComponent<ShrinkAndDestroy>();
                    shrinkScript2.mbWaitingForTrigger = false;
                    AudioHUDManager.instance.PlayerOreFound();
                    this.mnFound++;
                    if (this.mnFound > this.mnMaxFind) {
                        this.mbDoingPing = false;
                    }
                }
            }
        }
        // Y sweeps from -lnXMax up to lnXMax. Past that it wraps to -lnXMax and x steps. Once x
        // passes lnYMax, x wraps to -lnYMax and the radius grows by mnRadGrowRate. The first sweep
        // of a ping starts at x=0, not at -lnYMax.
        this.mnPingY++;
        if (this.mnPingY > lnXMax) {
            this.mnPingY = -lnXMax;
            this.mnPingX++;
            if (this.mnPingX > lnYMax) {
                this.mnPingX = -lnYMax;
                this.mnRad += mnRadGrowRate;
            }
        }
    }
}
