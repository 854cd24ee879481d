/*
 * Runs the voxel world for one scene: it sizes load and view distances from quality level, memory
 * and a command-line check, then creates the managers in Awake. Update shows a key-driven world
 * picker until StartGame creates the player frustrum and starts the disk, segment-manager, terrain
 * and node-worker threads. Later frames wait for a generated segment to spawn the local player and
 * pump the per-frame managers. Reads and edits address cubes by world coordinates; the segment
 * comes from the first frustrum that holds it, and edits are queued on it as build orders for the
 * node worker. Static console commands act on the single instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;

public class WorldScript : MonoBehaviour
{
    /// <summary>
    /// Radius in segments of the player frustrum; StartGame builds a cube of mnLoadDistance * 2 + 1
    /// segments per side around the spawn segment. Awake overwrites the inspector value for most
    /// quality levels.
    /// </summary>
    public int mnLoadDistance = 15;
    /// <summary>
    /// Draw distance in segments, set by the same rules as mnLoadDistance in Awake.
    /// </summary>
    public int mnViewDistance = 5;
    public int maxMemoryBlocks = 9261;      // 21*21*21
    /// <summary>
    /// Only used as the capacity handed to the OrderBlockManager in Awake.
    /// </summary>
    public int maxOrderBlocks = 200;
    public GameObject segmentPrefab;
    public Camera debugCamera;
    public GameObject localPlayerPrefab;
    /// <summary>
    /// Stays null until SpawnLocalPlayer instantiates the prefab, so HasGameStarted, the sparkly
    /// update and the console commands all key off it.
    /// </summary>
    public LocalPlayerScript localPlayerInstance;

    [HideInInspector]
    public PlayerWorldSettings mPlayerWorldSettings = null;
    [HideInInspector]
    public GameObject mPlayerPet = null;
    public GameObject mPlayerPetPrefab = null;

    public GameObject sparklyPrefab = null;
    /// <summary>
    /// Created hidden by SpawnLocalPlayer and moved by UpdateSparkly to the segment being
    /// generated.
    /// </summary>
    public GameObject sparklyInstance = null;

    public GameObject testObject = null;

    /// <summary>
    /// Worlds found on disk by Start when no world was picked in the menu; SetWorldDirFromIndex
    /// reads it, so it is only filled on the path where that method can run.
    /// </summary>
    private WorldData[] mTScreenWorlds;

    // Global world variables.
    public static WorldScript instance = null;
    /// <summary>
    /// Static copy of the inspector prefab, assigned in Awake so code without a reference to this
    /// component can reach it.
    /// </summary>
    public static GameObject SegmentPrefab = null;
    /// <summary>
    /// Replaced in StartGame with a generator seeded from the world seed, so draws made after that
    /// follow the world.
    /// </summary>
    public static System.Random random = new System.Random();

    public ParticleSystem workshopParticles = null;
    public GameObject dynamicCustomPrefab = null;
    public StructureDetectionScript mStructureDetectionScript = null;
    /// <summary>
    /// Added to each axis of a position before storing it; the console teleport adds it so typed
    /// coordinates are relative to it, and StartGame subtracts it when logging the saved position.
    /// </summary>
    public const long mDefaultOffset = 4611686017890516992L;

    /// <summary>
    /// Cube type written by Dig and reported by GetCube and GetCubeValue for segments flagged
    /// empty.
    /// </summary>
    private const ushort AirCubeType = 1;

    /// <summary>
    /// Build command codes produced by GetBuildCommand and stored in each BuildOrder.
    /// </summary>
    private const byte BuildCmdAirToSolid = 0;
    private const byte BuildCmdSolidToAir = 1;
    private const byte BuildCmdNoChange = 3;

    [HideInInspector]
    public bool mbIsServer = false;
    [HideInInspector]
    public bool mbHasPlayer = false;
    [HideInInspector]
    public bool mbPlayerSpawned = false;
    /// <summary>
    /// Saved position from PlayerWorldSettings; used only when mbSpawnExactly is set.
    /// </summary>
    private long mnSpawnPosX;
    private long mnSpawnPosY;
    private long mnSpawnPosZ;
    /// <summary>
    /// Set by StartGame when a saved player position exists, switching Update and SpawnLocalPlayer
    /// from searching for a spawn point to reusing that position.
    /// </summary>
    private bool mbSpawnExactly = false;

    [HideInInspector]
    public List<WorldFrustrum> maFrustrums = null;
    [HideInInspector]
    public WorldFrustrum mPlayerFrustrum = null;  // For now assume local player is always loading by default.
    [HideInInspector]
    int mnCurrentFrustrumID = 0;
    [HideInInspector]
    public List<MachineFrustrum> mMachineFrustrums = null;

    [HideInInspector]
    public SegmentManagerThread mSegmentManagerThread = null;
    [HideInInspector]
    public DiskThread mDiskThread = null;
    [HideInInspector]
    public NodeWorkerThread mNodeWorkerThread = null;
    [HideInInspector]
    public TerrainGenThread mTerrainGenThread = null;
    [HideInInspector]
    public SegmentUpdater mSegmentUpdater = null;
    [HideInInspector]
    public EntityManager mEntityManager = null;
    [HideInInspector]
    public ItemManager mItemManager = null;
    [HideInInspector]
    public CustomObjectManager mCustomManager = null;
    [HideInInspector]
    public OrderBlockManager mOrderBlockManager = null;
    [HideInInspector]
    public WorldData mWorldData = null;
    public static eGameMode meGameMode = eGameMode.eSurvival;
    [HideInInspector]
    public ConcurrentQueue<Segment> mCleanUpQueue = null;
    [HideInInspector]
    public List<Player> mPlayers = null;
    [HideInInspector]
    private System.Diagnostics.Stopwatch mWatch = new System.Diagnostics.Stopwatch();

    public static bool mbGameStarted;
    public int NodeRenderVisibilityRate = 120;

    /// <summary>
    /// True once SpawnLocalPlayer has assigned a LocalPlayerScript, not merely once StartGame has
    /// run.
    /// </summary>
    public bool HasGameStarted()
    {
        return (instance.localPlayerInstance != null);
    }
    public static bool Is64Bit = false;
    /// <summary>
    /// Returns true when the process command line contains "64", logging an error in that case; the
    /// assembly handle is fetched but not read.
    /// </summary>
    public static bool is64Bit()
    {
        Assembly myAssembly = Assembly.GetExecutingAssembly();
        string CommandLine = System.Environment.CommandLine;
        if (CommandLine.Contains("64"))
        {
            Debug.LogError("JORDAN HAS BEEN AN IDIOT! 32 BIT DEFINE BUT 64 BIT EXE!");
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Picks the distances, publishes the instance and creates the managers; the thread objects are
    /// built here but not started until StartGame.
    /// </summary>
    void Awake()
    {

        // No world chosen means the scene was launched directly, which also makes Update show the
        // F-key world picker.
        if (PersistentSettings.SelectedWorld == null)
        {
            Debug.Log("****************************** No world selected from menu **********************************");
            // The menu starts networking; a game scene played without it starts it here.
            NetworkManager.InitInstance();
        }
        else
        {
            meGameMode = PersistentSettings.SelectedWorld.meGameMode;
            Debug.Log("Selected a " + meGameMode +" world");
        }

        int aQualityLevel = QualitySettings.GetQualityLevel();
        // Levels 0 to 4 give 4 + level, e.g. level 2 gives 6 for both distances; level 5 and above
        // keep the inspector values.
        if (aQualityLevel < 5)
        {
            mnLoadDistance = 4 + aQualityLevel;
            mnViewDistance = 4 + aQualityLevel;
        }

        int lnMaxMemory = SystemInfo.systemMemorySize;
        Debug.Log("System has " + lnMaxMemory + " memory");

        bool aIs64Bit = is64Bit();

        if (aIs64Bit)
        {
            Is64Bit = true;
            Debug.Log("Detected 64 bit!");
            // Below 3200 MB only a warning is logged and the distances stay as computed.
            if (lnMaxMemory < 3200)
            {
                Debug.Log("Warning! Your computer doesn't have very much ram, we do NOT RECOMMEND high detail settings!");
            }
            else
            {
                // Adds half again with integer division, e.g. 6 becomes 9; levels 4 and 5 then
                // replace the result with fixed values.
                mnViewDistance += mnViewDistance / 2;
                mnLoadDistance += mnLoadDistance / 2;
                if (aQualityLevel == 4)
                {
                    mnViewDistance = 27;
                    mnLoadDistance = 27;
                }
                if (aQualityLevel == 5)
                {
                    mnViewDistance = 30;
                    mnLoadDistance = 30;
                }
            }
        }
        else
        {
            Is64Bit = false;
        }

        // The survival caps apply whenever Is64Bit is set, even on the low-memory path, and every
        // survival world then loses one segment, e.g. level 4 gives 20 - 1 = 19.
        if (meGameMode == eGameMode.eSurvival)
        {
            if (Is64Bit)
            {
                if (aQualityLevel == 4)
                {
                    mnViewDistance = 20;
                    mnLoadDistance = 20;
                }
                if (aQualityLevel == 5)
                {
                    mnViewDistance = 25;
                    mnLoadDistance = 25;
                }
            }
            mnViewDistance -= 1;
            mnLoadDistance -= 1;
        }

        Debug.Log("Intialising with a Draw distance of " + mnViewDistance + " and a load distance of " + mnLoadDistance);
        // Set before the managers below are created, so their constructors can reach
        // WorldScript.instance.
        instance = this;

        PersistentSettings.PersistentInit();
        SegmentPrefab = segmentPrefab;

        mOrderBlockManager = new OrderBlockManager(maxOrderBlocks);

        // Set defaults for world data.
        mWorldData = new WorldData();
        mWorldData.mnWorldSeed = 0;
        mWorldData.mName = "World";
        mWorldData.mPath = "World";
        mWorldData.mnVersion = 1;

        maFrustrums = new List<WorldFrustrum>(64);
        mnCurrentFrustrumID = 0;

        mMachineFrustrums = new List<MachineFrustrum>(100);

        mPlayers = new List<Player>(16);

        mCleanUpQueue = new ConcurrentQueue<Segment>();

        // Logs an estimate only: a 16 x 16 x 16 cube count per segment over a (2d + 1) cubed
        // block, times 2 bytes plus the CubeData size. For a load distance of 4 the diameter is 9,
        // giving 729 segments and 2,985,984 cubes.
        int lnLoadDiam = mnLoadDistance * 2 + 1;
        int lnTerrainMem = 16 * 16 * 16 * lnLoadDiam * lnLoadDiam * lnLoadDiam;
        int lnCubeSize = 2 + System.Runtime.InteropServices.Marshal.SizeOf(typeof(CubeData));
        int lnSegmentMem = lnTerrainMem * lnCubeSize;
        Debug.Log("Load distance uses approx " + lnSegmentMem + " bytes per frustrum");
        int lnSegmentKiloMem = lnSegmentMem / 1024;
        int lnSegmentMegMem = lnSegmentKiloMem / 1024;
        Debug.Log("Load distance uses approx " + lnSegmentMegMem + " Megs per frustrum");

        mSegmentManagerThread = new SegmentManagerThread();
        mSegmentUpdater = new SegmentUpdater();
        mEntityManager = new EntityManager();
        mCustomManager = new CustomObjectManager();
        mStructureDetectionScript = new StructureDetectionScript();
        mItemManager = new ItemManager();
    }

    /// <summary>
    /// Only lists worlds for the picker; nothing is read when the menu already chose one.
    /// </summary>
    void Start()
    {
        if (PersistentSettings.SelectedWorld == null)
        {
            WorldData[] worlds = DiskWorld.ReadAvailableWorlds();
            Debug.Log("Read " + worlds.Length + " worlds");
            foreach(WorldData wData in worlds)
            {
                Debug.Log("World: " + wData.mPath);
            }
            mTScreenWorlds = worlds;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Load up menu if we don't have a game runnnin.
        if (mTerrainGenThread == null)
        {
            Achievements.instance.UnlockAchievement(Achievements.eAchievements.eDayOne, false);

            // A world chosen in the menu starts at once on the first frame.
            if (PersistentSettings.SelectedWorld != null)
            {
                StartGame(PersistentSettings.SelectedWorld);
            }
            else
            {
                if (Input.GetButton("Test") || Input.GetKeyDown(KeyCode.Space))
                {
                    Debug.Log("Starting game and locking cursor!");
                    // The Test button or Space starts the world named by
                    // DiskArchiver.DEBUG_WORLD_DIR; F1 to F10 pick that name first, by index 0 to
                    // 9.
                    Screen.lockCursor = true;
                    StartGame(null);
                }
                if (Input.GetKeyDown(KeyCode.F1))
                    SetWorldDirFromIndex(0);
                if (Input.GetKeyDown(KeyCode.F2))
                    SetWorldDirFromIndex(1);
                if (Input.GetKeyDown(KeyCode.F3))
                    SetWorldDirFromIndex(2);
                if (Input.GetKeyDown(KeyCode.F4))
                    SetWorldDirFromIndex(3);
                if (Input.GetKeyDown(KeyCode.F5))
                    SetWorldDirFromIndex(4);
                if (Input.GetKeyDown(KeyCode.F6))
                    SetWorldDirFromIndex(5);
                if (Input.GetKeyDown(KeyCode.F7))
                    SetWorldDirFromIndex(6);
                if (Input.GetKeyDown(KeyCode.F8))
                    SetWorldDirFromIndex(7);
                if (Input.GetKeyDown(KeyCode.F9))
                    SetWorldDirFromIndex(8);
                if (Input.GetKeyDown(KeyCode.F10))
                    SetWorldDirFromIndex(9);
            }

        }
        else
        {
            // Polled every frame until a spawn succeeds, because the target segment may still be
            // loading or generating; SpawnLocalPlayer sets mbPlayerSpawned, which ends the
            // polling.
            if (mbHasPlayer && !mbPlayerSpawned)
            {
                if (mbSpawnExactly)
                {
                    // Exact spawn waits for the segment holding the saved position itself.
                    Segment aSegment = mPlayerFrustrum.GetSegment(mnSpawnPosX, mnSpawnPosY, mnSpawnPosZ);
                    if (aSegment != null && aSegment.mbInitialGenerationComplete)
                    {
                        Debug.Log("Attempting to exactly spawn player");
                        SpawnLocalPlayer(aSegment);
                    }
                }
                else
                {
                    // Without a saved position the frustrum chooses the segment.
                    Segment aSegment = mPlayerFrustrum.GetEligibleSpawnSegment();
                    if (aSegment != null && aSegment.mbInitialGenerationComplete)
                    {
                        Debug.Log("Attempting to roughly spawn player");
                        SpawnLocalPlayer(aSegment);
                    }
                }
            }

            // Times the manager updates and keeps the largest frame seen in HUDManager.
            mWatch.Reset();
            mWatch.Start();

            CustomObjectManager.instance.UnityUpdate();

            mSegmentUpdater.UnityUpdate();
            EntityManager.instance.UnityUpdate();
            if(CustomObjectPreviewManager.instance != null)
                CustomObjectPreviewManager.instance.UnityUpdate();

            mWatch.Stop();
            double aUpdateTime = mWatch.Elapsed.TotalMilliseconds;
            if (aUpdateTime > HUDManager.mrMaxUpdateTime)
            {
                HUDManager.mrMaxUpdateTime = aUpdateTime;
            }
        }
        // Only after a spawn, because SpawnLocalPlayer is what creates sparklyInstance.
        if (mbHasPlayer && localPlayerInstance != null)
        {
            UpdateSparkly();
        }

        // This gets run all the time, gameplay or menu. Also gets run before game proper starts obvs.
        if (mCleanUpQueue.IsEmpty == false)
        {
            mWatch.Reset();
            mWatch.Start();

            int lnDequeuedCount = 0;
            // Drains everything queued at this moment; a failed TryDequeue ends the loop rather
            // than spinning.
            while (mCleanUpQueue.IsEmpty == false)
            {
                Segment aSegment;
                if (mCleanUpQueue.TryDequeue(out aSegment))
                {
                    aSegment.CleanUp();
                    ++lnDequeuedCount;
                }
                else
                {
                    break;
                }
            }
            HUDManager.mnNodesCleaned += lnDequeuedCount;

            mWatch.Stop();
            double aUpdateTime = mWatch.Elapsed.TotalMilliseconds;
            if (aUpdateTime > HUDManager.mrMaxCleanupTime)
            {
                HUDManager.mrMaxCleanupTime = aUpdateTime;
            }
        }
    }

    /// <summary>
    /// Loads or creates world data, builds the player frustrum around the spawn segment and starts
    /// the worker threads. The frustrum has to be in maFrustrums before the threads start, and the
    /// disk thread must exist before PlayerWorldSettings loads.
    /// </summary>
    void StartGame(WorldData selectedWorld)
    {
        Debug.Log("******************** STARTING GAME ********************");

        mbGameStarted = true;
        // Set unconditionally, so every branch below that checks mbIsServer runs.
        mbIsServer = true;
        mbHasPlayer = true;

        if (selectedWorld == null)
        {
            // The debug world directory is read; if it holds no world data, the default data just
            // takes its name as a new world.
            WorldData lLoadData = DiskWorld.ReadWorldDataDir(DiskArchiver.DEBUG_WORLD_DIR);
            if (lLoadData == null)
            {
                mWorldData.mName = DiskArchiver.DEBUG_WORLD_DIR;
                mWorldData.mPath = DiskArchiver.DEBUG_WORLD_DIR;
            }
            else
            {
                mWorldData = lLoadData;
                meGameMode = mWorldData.meGameMode;
            }
        }
        else
        {
            mWorldData = selectedWorld;
        }
        // Reseeded after the world data is final so the seed comes from the loaded world.
        random = new System.Random(mWorldData.mnWorldSeed);

        AudioHUDManager.instance.StartGame();
        
        // Default spawn is the offset origin on all three axes unless a saved position replaces
        // it.
        long lnSpawnPosition = WorldScript.mDefaultOffset;
        long lnSpawnPositionY = WorldScript.mDefaultOffset;
        long lnSpawnPositionZ = WorldScript.mDefaultOffset;

        if (mbIsServer)
        {
            // Do not move this block.
            if (mDiskThread == null)
            {
                mDiskThread = new DiskThread(mWorldData);
            }

            mPlayerWorldSettings = new PlayerWorldSettings();
            mPlayerWorldSettings.Load();
        }

        // A saved position is used both to centre the frustrum and, through mbSpawnExactly, as the
        // exact spawn point later.
        if (mPlayerWorldSettings.mbDataLoaded)
        {
            Debug.Log(String.Format("Previous player position was at ({0},{1},{2})",
                mPlayerWorldSettings.mnLoadedX - mDefaultOffset, mPlayerWorldSettings.mnLoadedY - mDefaultOffset, mPlayerWorldSettings.mnLoadedZ - mDefaultOffset));
            lnSpawnPosition = mPlayerWorldSettings.mnLoadedX;
            lnSpawnPositionY = mPlayerWorldSettings.mnLoadedY;
            lnSpawnPositionZ = mPlayerWorldSettings.mnLoadedZ;
            mnSpawnPosX = lnSpawnPosition;
            mnSpawnPosY = lnSpawnPositionY;
            mnSpawnPosZ = lnSpawnPositionZ;
            mbSpawnExactly = true;
        }

        // Frustrum origin needs to be integer alignment to segments or the appropriate corresponding segment queries return null.
        lnSpawnPosition = (lnSpawnPosition >> 4) << 4;
        lnSpawnPositionY = (lnSpawnPositionY >> 4) << 4;
        lnSpawnPositionZ = (lnSpawnPositionZ >> 4) << 4;

        // Subtracting mnLoadDistance segments per axis puts the spawn segment in the centre; a
        // load distance of 4 gives a 9-segment cube whose origin is 64 cubes below the aligned
        // spawn on each axis.
        mPlayerFrustrum = new WorldFrustrum(mnLoadDistance * 2 + 1, mnCurrentFrustrumID++, lnSpawnPosition - (mnLoadDistance * 16),
            lnSpawnPositionY - (mnLoadDistance * 16), lnSpawnPositionZ - (mnLoadDistance * 16));
        mPlayerFrustrum.mbIsPlayerFrustrum = true;
        maFrustrums.Add(mPlayerFrustrum);

        if (mNodeWorkerThread == null)
        {
            mNodeWorkerThread = new NodeWorkerThread();
        }
        if (mbIsServer)
        {
            if (mTerrainGenThread == null)
            {
                mTerrainGenThread = new TerrainGenThread();
            }

            mDiskThread.Start();
            mSegmentManagerThread.Start();
            mTerrainGenThread.Start();
            NetworkManager.instance.StartServer(false);
        }
        // Moved from the above if(mbIsServer) because I need the custommanager when I hit start
        mCustomManager.Init();

        mNodeWorkerThread.Start();

        Achievements.instance.UnlockAchievement(Achievements.eAchievements.eCreatedAWorld, false);
        if (meGameMode == eGameMode.eSurvival)
        {
            Achievements.instance.UnlockAchievement(Achievements.eAchievements.eSurvive, false);
        }
    }

    /// <summary>
    /// Only while the terrain thread is generating for the player frustrum; in every other state
    /// the sparkly is left as it was.
    /// </summary>
    public void UpdateSparkly()
    {
        // Gen thread gen's segments in a 16 x 16 x 16 cube, so sparkly is 8, 8, 8 offset from origin pos.
        if ((mTerrainGenThread != null) && mTerrainGenThread.mbGenerating == true)
        {
            if(mTerrainGenThread.internalFrustrum == mPlayerFrustrum){
                if (mTerrainGenThread == null)
                {
                    Debug.Log("mTerrainGenThread is null?");
                }
                Segment InternalSegment = mTerrainGenThread.internalSegment;
                if (InternalSegment != null)
                {
                    // Placed at the base corner of the segment currently being generated,
                    // converted into frustrum space.
                    long SparklyBaseX = InternalSegment.baseX;
                    long SparklyBaseY = InternalSegment.baseY;
                    long SparklyBaseZ = InternalSegment.baseZ;
                    sparklyInstance.SetActive(true);
                    sparklyInstance.transform.position = mPlayerFrustrum.GetCoordsToUnity(SparklyBaseX, SparklyBaseY, SparklyBaseZ);
                }
                else
                {
                    sparklyInstance.SetActive(false);
                }
            }
        }
    }

    public void TeleportPlayer(long x, long y, long z)
    {
        if (!mbHasPlayer || !mbPlayerSpawned)
        {
            return;
        }
        localPlayerInstance.Teleport(x, y, z);
    }

    /// <summary>
    /// Draws a cube of side mnDim from the workshop origin: the twelve DoTwoCornerParticles calls
    /// cover its twelve edges, then one particle is emitted at each of the eight corners.
    /// </summary>
    public void UpdateWorkshopParticles(Workshop workshop)
    {
        Vector3 lWorkshopOrigin = mPlayerFrustrum.GetCoordsToUnity(workshop.mnX, workshop.mnY, workshop.mnZ);
        float lWorkshopDim = (float)workshop.mnDim;

        Vector3 lWorkshopBLF = new Vector3(lWorkshopOrigin.x, lWorkshopOrigin.y, lWorkshopOrigin.z);
        Vector3 lWorkshopBUF = new Vector3(lWorkshopOrigin.x, lWorkshopOrigin.y + lWorkshopDim, lWorkshopOrigin.z);
        Vector3 lWorkshopBLB = new Vector3(lWorkshopOrigin.x + lWorkshopDim, lWorkshopOrigin.y, lWorkshopOrigin.z + lWorkshopDim);
        Vector3 lWorkshopBUB = new Vector3(lWorkshopOrigin.x + lWorkshopDim, lWorkshopOrigin.y + lWorkshopDim, lWorkshopOrigin.z + lWorkshopDim);
        Vector3 lWorkshopTLF = new Vector3(lWorkshopOrigin.x, lWorkshopOrigin.y, lWorkshopOrigin.z + lWorkshopDim);
        Vector3 lWorkshopTUF = new Vector3(lWorkshopOrigin.x + lWorkshopDim, lWorkshopOrigin.y + lWorkshopDim, lWorkshopOrigin.z);
        Vector3 lWorkshopTUB = new Vector3(lWorkshopOrigin.x, lWorkshopOrigin.y + lWorkshopDim, lWorkshopOrigin.z + lWorkshopDim);
        Vector3 lWorkshopTLB = new Vector3(lWorkshopOrigin.x + lWorkshopDim, lWorkshopOrigin.y, lWorkshopOrigin.z);

        DoTwoCornerParticles(lWorkshopBLF, lWorkshopTLF);
        DoTwoCornerParticles(lWorkshopBLF, lWorkshopTLB);
        DoTwoCornerParticles(lWorkshopBLF, lWorkshopBUF);
        DoTwoCornerParticles(lWorkshopBLB, lWorkshopBUB);
        DoTwoCornerParticles(lWorkshopTLF, lWorkshopTUB);
        DoTwoCornerParticles(lWorkshopTUF, lWorkshopTLB);

        DoTwoCornerParticles(lWorkshopBLB, lWorkshopTLF);
        DoTwoCornerParticles(lWorkshopBLB, lWorkshopTLB);
        DoTwoCornerParticles(lWorkshopBUF, lWorkshopTUF);
        DoTwoCornerParticles(lWorkshopBUF, lWorkshopTUB);
        DoTwoCornerParticles(lWorkshopBUB, lWorkshopTUF);
        DoTwoCornerParticles(lWorkshopBUB, lWorkshopTUB);

        this.workshopParticles.transform.position = lWorkshopBLF;
        this.workshopParticles.Emit(1);
        this.workshopParticles.transform.position = lWorkshopBUF;
        this.workshopParticles.Emit(1);
        this.workshopParticles.transform.position = lWorkshopBLB;
        this.workshopParticles.Emit(1);
        this.workshopParticles.transform.position = lWorkshopBUB;
        this.workshopParticles.Emit(1);
        this.workshopParticles.transform.position = lWorkshopTLF;
        this.workshopParticles.Emit(1);
        this.workshopParticles.transform.position = lWorkshopTUF;
        this.workshopParticles.Emit(1);
        this.workshopParticles.transform.position = lWorkshopTUB;
        this.workshopParticles.Emit(1);
        this.workshopParticles.transform.position = lWorkshopTLB;
        this.workshopParticles.Emit(1);
    }

    public void ClearWorkshopParticles()
    {
    }

    /// <summary>
    /// Emits 4 * length particles from lPos1 towards lPos2 at equal steps. For length 3 that is 12
    /// particles 0.25 apart, the last at 2.75, so the far end gets none; lengths under 0.25 give a
    /// count of 0 and nothing is emitted.
    /// </summary>
    private void DoTwoCornerParticles(Vector3 lPos1, Vector3 lPos2)
    {
        Vector3 lPosDelta = lPos2 - lPos1;
        float aLength = lPosDelta.magnitude;
        int aDensity = (int)(4 * aLength);
        lPosDelta.Normalize();
        Vector3 aCurrPos = lPos1;
        for (int aSingleParticle = 0;
            aSingleParticle < aDensity; aSingleParticle++)
        {
            this.workshopParticles.transform.position = aCurrPos;
            this.workshopParticles.Emit(1);
            aCurrPos = aCurrPos + (lPosDelta * (aLength / aDensity));
        }

    }

    // Prior to exit.
    void ShutDown()
    {
        NetworkManager.instance.CleanUp();

        if (mPlayerWorldSettings != null)
        {
            mPlayerWorldSettings.CleanUp();
        }

        if (mTerrainGenThread != null)
        {
            mTerrainGenThread.CleanUp();
        }

        if (mNodeWorkerThread != null)
        {
            mNodeWorkerThread.CleanUp();
        }

        if (mDiskThread != null)
        {
            mDiskThread.CleanUp();
        }

        if (mSegmentManagerThread != null)
        {
            mSegmentManagerThread.CleanUp();
        }

        if (localPlayerInstance != null)
        {
            localPlayerInstance.CleanUp();
        }

        SegmentMeshCreator.ShutDown();
        GameManager.instance.CleanUp();
        Steamworks.CleanUp();
    }

    void OnApplicationQuit()
    {
        ShutDown();
    }

    /// <summary>
    /// Only the terrain thread is paused and resumed; the other threads keep running.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (mTerrainGenThread != null)
            {
                mTerrainGenThread.Suspend();
            }
        }
        else
        {
            if (mTerrainGenThread != null)
            {
                mTerrainGenThread.Resume();
            }
        }
    }

    /// <summary>
    /// Chooses a cube position in seg, then creates the player, pet and sparkly and marks the
    /// player spawned. Order of preference: the saved or default position in an empty segment, the
    /// saved position if that cube is passable, the top surface of the first column holding a solid
    /// cube, and a fixed fallback.
    /// </summary>
    void SpawnLocalPlayer(Segment seg)
    {
        Debug.Log("WorldScript::SpawnLocalPlayer");

        if (seg == null)
        {
            Debug.LogError("Spawning segment is null!");
        }
        if (mPlayerFrustrum == null)
        {
            Debug.LogError("Player Frustrum is null!");
        }
        long lnSpawnPosX = 0;
        long lnSpawnPosY = 0;
        long lnSpawnPosZ = 0;
        bool lbSpawned = false;

        // An empty segment has no cubes to test, so the position is taken as is; without a saved
        // one it is the base corner plus 7 on x and z.
        if (seg.mbIsEmpty)
        {
            Debug.Log("Spawning in empty segment");
            if (mbSpawnExactly)
            {
                lnSpawnPosX = mnSpawnPosX;
                lnSpawnPosY = mnSpawnPosY;
                lnSpawnPosZ = mnSpawnPosZ;
            }
            else
            {
                lnSpawnPosX = seg.baseX + 7;
                lnSpawnPosY = seg.baseY;
                lnSpawnPosZ = seg.baseZ + 7;
            }
            lbSpawned = true;
        }
        if (mbSpawnExactly && !lbSpawned)
        {
            Debug.Log("Attempting ExactSpawn of Local Player");
            // local exact pos.
            int lnSegX = (int)(mnSpawnPosX % 16);
            int lnSegY = (int)(mnSpawnPosY % 16);
            int lnSegZ = (int)(mnSpawnPosZ % 16);

            Debug.Log("Getting Cube (No checking)");
            ushort lCube = seg.GetCubeNoChecking(lnSegX, lnSegY, lnSegZ);
            Debug.Log("Verifying Passable flag!");
            if (CubeHelper.IsTypeConsideredPassable(lCube))
            {
                lnSpawnPosX = mnSpawnPosX;
                lnSpawnPosY = mnSpawnPosY;
                lnSpawnPosZ = mnSpawnPosZ;
                lbSpawned = true;
                Debug.Log("Spawning at exact position, skipping search for spawn point");
            }
            else
            {
                Debug.Log("Failed Exact Spawn");
            }
            Debug.Log("Exact Spawn code complete!");
        }

        if (!lbSpawned)
        {
            Debug.Log("Not skipping spawn search...");
            bool lbFoundSpawn = false;
            // Columns are tried by increasing x then z and each is scanned from the top down; the
            // break only leaves the y loop, and the lbFoundSpawn test stops the outer loops. The
            // first non-passable cube found puts the player one cube above it.
            for (int aSegX = 0; aSegX < SegmentCommon.SegmentSize && !lbFoundSpawn; ++aSegX)
            {
                for (int aSegZ = 0; aSegZ < SegmentCommon.SegmentSize && !lbFoundSpawn; ++aSegZ)
                {
                    for (int aSegY = (SegmentCommon.SegmentSize - 1); aSegY >= 0; --aSegY)
                    {
                        ushort lCube = seg.GetCubeNoChecking(aSegX, aSegY, aSegZ);
                        if (CubeHelper.IsTypeConsideredPassable(lCube) == false)
                        {
                            Debug.Log(String.Format("Spawning local player @{0}, {1}, {2}", aSegX, aSegY, aSegZ));
                            lnSpawnPosX = seg.baseX + aSegX;
                            lnSpawnPosY = seg.baseY + aSegY + 1; // We want the pos above the first non passable node
                            lnSpawnPosZ = seg.baseZ + aSegZ;
                            lbFoundSpawn = true;
                            break;
                        }
                    }
                }
            }
            if (!lbFoundSpawn)
            {
                Debug.LogError("No valid spawn pos in chosen segment!");
                // Used when every cube in the segment is passable.
                lnSpawnPosX = seg.baseX + 7;
                lnSpawnPosY = seg.baseY + 14;
                lnSpawnPosZ = seg.baseZ + 7;
            }
        }

        Debug.Log("Converting Pos to Unity...");
        Vector3 lStartSpawnPosition = mPlayerFrustrum.GetCoordsToUnity(lnSpawnPosX, lnSpawnPosY, lnSpawnPosZ);
        // The half-cube shift moves the player from the cube corner to the middle of the cube on x
        // and z; y is left on the cube floor.
        lStartSpawnPosition.x += 0.5f;
        lStartSpawnPosition.z += 0.5f;

        if (debugCamera == null)
        {
            Debug.LogError("debugCamera is null!");
        }
        Debug.Log("Instantiating Player");
        // The debug camera is switched off and the player camera is tagged MainCamera so only the
        // player view renders.
        this.debugCamera.gameObject.SetActive(false);
        GameObject initClone = (GameObject)Instantiate(localPlayerPrefab, lStartSpawnPosition, Quaternion.identity);
        initClone.SetActive(true);
        localPlayerInstance = initClone.GetComponent<LocalPlayerScript>(); // DOES NOT INIT THE PLAYER
        if (localPlayerInstance == null)
        {
            Debug.LogError("localPlayerInstance is null!");
        }
        Debug.Log("Spawning Player instance....");
        localPlayerInstance.Spawn(mPlayerFrustrum, lStartSpawnPosition);



        this.debugCamera.enabled = false;
        this.localPlayerInstance.playerCamera.tag = "MainCamera";
        this.localPlayerInstance.playerCamera.enabled = true;
        Debug.Log("Sparklies!");
        sparklyInstance = (GameObject)Instantiate(sparklyPrefab, Vector3.zero, Quaternion.identity);
        sparklyInstance.SetActive(false);

        // ARTHER PET CONFIGURATION & INIT STUFF
        Vector3 lPetSpawnPosition = lStartSpawnPosition + new Vector3(0.0f, 32f, 0.0f);
        Debug.Log("Spawn Configuring ARTHER!");
        mPlayerPet = (GameObject)Instantiate(mPlayerPetPrefab, lPetSpawnPosition, Quaternion.identity);
        mPlayerPet.SetActive(true);
        mPlayerPet.GetComponent<ARTHERPet>().mFrustrum = this.mPlayerFrustrum;
        mPlayerPet.GetComponent<ARTHERPet>().Spawn(lPetSpawnPosition, initClone);
        // Setting this stops Update from trying to spawn again and lets TeleportPlayer and the
        // console commands act.
        mbPlayerSpawned = true;
        Debug.Log("Configuring Disk Thread");
        if (mDiskThread == null)
        {
            Debug.LogError("mDiskThread is null!");
        }
        // Disk compression is only enabled once the player exists.
        mDiskThread.mbCompressionAllowed = true;
        Debug.Log("** SpawnLocalPlayer Complete! **");
    }

    /// <summary>
    /// Returns the first hit: active world frustrums in list order, then machine frustrums; null
    /// when no frustrum holds the position.
    /// </summary>
    public Segment GetSegment(long x, long y, long z)
    {
        // Loop through all the frustrums, find the segment querying for.
        for (int i = 0; i < maFrustrums.Count; ++i)
        {
            WorldFrustrum aFrustrum = maFrustrums[i];
            if (aFrustrum.mbActive)
            {
                Segment lSegment = aFrustrum.GetSegment(x, y, z);
                if (lSegment != null)
                {
                    return lSegment;
                }
            }
        }

        for (int i = 0; i < mMachineFrustrums.Count; ++i)
        {
            MachineFrustrum aFrustrum = mMachineFrustrums[i];
            Segment lSegment = aFrustrum.GetSegment(x, y, z);
            if (lSegment != null)
            {
                return lSegment;
            }
        }
        return null;
    }

    /// <summary>
    /// lPos is relative to the frustrum origin; it is truncated to whole cubes and shifted into
    /// world coordinates before the lookup.
    /// </summary>
    public bool IsVoxelPassable(WorldFrustrum frustrum, Vector3 lPos)
    {

        if (frustrum == null)
        {
            throw new AssertException("Can't do this without a frustrum.");
        }

        // Convert lPos into world coords, so they are in the same coordinate space as frustrum.mOriginInSegments
        long lWorldX = (long)lPos.x + frustrum.mOriginX;
        long lWorldY = (long)lPos.y + frustrum.mOriginY;
        long lWorldZ = (long)lPos.z + frustrum.mOriginZ;

        // We don't test for larger than 21 because that'd be really slow...
        if (lWorldX < 0)
        {
            return false;
        }
        if (lWorldY < 0)
        {
            return false;
        }
        if (lWorldZ < 0)
        {
            return false;
        }

        ushort lCube = GetCube(lWorldX, lWorldY, lWorldZ);
        return (CubeHelper.IsTypeConsideredPassable(lCube));
    }

    /// <summary>
    /// Returns 0 when no generated segment holds the position and the air type for empty segments;
    /// otherwise reads the cube at the position modulo the segment size.
    /// </summary>
    public ushort GetCube(long lnWorldX, long lnWorldY, long lnWorldZ)
    {
        Segment lSegment = GetSegment(lnWorldX, lnWorldY, lnWorldZ);
        if (lSegment == null || !lSegment.mbInitialGenerationComplete)
        {
            return 0;
        }
        else if (lSegment.mbIsEmpty)
        {
            return AirCubeType;
        }
        int lSegmentOffsetX = (int)(lnWorldX % SegmentCommon.SegmentSize);
        int lSegmentOffsetY = (int)(lnWorldY % SegmentCommon.SegmentSize);
        int lSegmentOffsetZ = (int)(lnWorldZ % SegmentCommon.SegmentSize);

        return lSegment.GetCubeNoChecking(lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ);
    }

    /// <summary>
    /// Same lookup rules as GetCube, but returns the mValue field of the cube's data instead of its
    /// type.
    /// </summary>
    public ushort GetCubeValue(long lnWorldX, long lnWorldY, long lnWorldZ)
    {
        Segment lSegment = GetSegment(lnWorldX, lnWorldY, lnWorldZ);
        if (lSegment == null || !lSegment.mbInitialGenerationComplete)
        {
            return 0;
        }
        else if (lSegment.mbIsEmpty)
        {
            return AirCubeType;
        }
        int lSegmentOffsetX = (int)(lnWorldX % SegmentCommon.SegmentSize);
        int lSegmentOffsetY = (int)(lnWorldY % SegmentCommon.SegmentSize);
        int lSegmentOffsetZ = (int)(lnWorldZ % SegmentCommon.SegmentSize);

        return lSegment.GetCubeDataNoChecking(lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ).mValue;
    }

    /// <summary>
    /// Writes mValue only; missing, ungenerated or empty segments are left untouched and nothing is
    /// reported.
    /// </summary>
    public void SetCubeData(long lnWorldX, long lnWorldY, long lnWorldZ, ushort lValue)
    {
        Segment lSegment = GetSegment(lnWorldX, lnWorldY, lnWorldZ);
        if (lSegment == null || !lSegment.mbInitialGenerationComplete)
        {
            return;
        }
        else if (lSegment.mbIsEmpty)
        {
            return;
        }
        int lSegmentOffsetX = (int)(lnWorldX % SegmentCommon.SegmentSize);
        int lSegmentOffsetY = (int)(lnWorldY % SegmentCommon.SegmentSize);
        int lSegmentOffsetZ = (int)(lnWorldZ % SegmentCommon.SegmentSize);

        lSegment.SetCubeValueNoChecking(lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ, lValue);
    }

    /// <summary>
    /// Linear search by id; an unknown id throws rather than returning null.
    /// </summary>
    public WorldFrustrum GetFrustrum(int frustrumID)
    {
        for (int i = 0; i < maFrustrums.Count; ++i)
        {
            if (maFrustrums[i].mnFrustrumID == frustrumID)
            {
                return maFrustrums[i];
            }
        }
        throw new AssertException("Requested unknown frustrum " + frustrumID + "!");
    }

    /// <summary>
    /// Flags the frustrum as changed, going through GetFrustrum so an unknown id throws.
    /// </summary>
    public void MarkFrustrumUnsaved(int frustrumID)
    {
        WorldFrustrum lFrustrum = GetFrustrum(frustrumID);
        lFrustrum.mbChanged = true;
    }

    /// <summary>
    /// Converts a frustrum-relative position to world coordinates by truncating each axis and
    /// adding the origin.
    /// </summary>
    public void BuildImmediate(WorldFrustrum frustrum, Vector3 lPos, ushort leType, ushort leValue)
    {
        long x = frustrum.mOriginX + (long)lPos.x;
        long y = frustrum.mOriginY + (long)lPos.y;
        long z = frustrum.mOriginZ + (long)lPos.z;
        BuildImmediate(frustrum, x, y, z, leType, leValue);
    }

    public void BuildImmediate(WorldFrustrum frustrum, long x, long y, long z, ushort leType, ushort leValue)
    {
        Segment lSegment = frustrum.GetSegment(x, y, z);
        if (lSegment == null || !lSegment.mbInitialGenerationComplete)
        {
            if (lSegment == null)
                Debug.Log("Null segment");
            else if (!lSegment.mbInitialGenerationComplete)
                Debug.Log("mbInitialGenerationComplete false");
            return;
        }

        // THIS DEPENDS ON SEGMENT SIZE BEING EQUAL TO OR * N TO 16
        int segX = (int)(x & 15);
        int segY = (int)(y & 15);
        int segZ = (int)(z & 15);
        BuildImmediate(lSegment, segX, segY, segZ, leType, leValue);


    }
    /// <summary>
    /// Writes the new type and value into the segment arrays at once, then queues a build order so
    /// the node worker rebuilds the segment. A segment already dirty instead goes through Build,
    /// which only queues the order and leaves the arrays unchanged.
    /// </summary>
    public void BuildImmediate(Segment segment, int x, int y, int z, ushort leType, ushort leValue)
    {
        if (segment.mbDirty)
        {
            Build(segment, x, y, z, leType, leValue);
            return;
        }

        if (segment.mbIsEmpty)
        {
            segment.PopulateEmptySegment();
        }

        // Cubes are stored y-major as y * 256 + z * 16 + x, e.g. x = 3, y = 2, z = 1 gives 531.
        int index = (y << 8) + (z << 4) + x;
        ushort lePreviousType = segment.maCubes[index];
        segment.maCubes[index] = leType;

        // Read, changed and stored back because CubeData is copied by value when read from the
        // array.
        CubeData data = segment.maCubeData[index];
        data.mValue = leValue;
        segment.maCubeData[index] = data;

        BuildOrder order;

        order = new BuildOrder();
        order.x = (byte)x;
        order.y = (byte)y;
        order.z = (byte)z;
        order.type = leType;
        order.val = leValue;
        // The command is worked out from the type before this edit, which is why lePreviousType is
        // read before the array is overwritten.
        order.command = GetBuildCommand(lePreviousType, leType);
        segment.QueueBuildOrder(ref order);

        segment.mbDirty = true;
        mNodeWorkerThread.KickNodeWorkerThread();
    }

    /// <summary>
    /// Returns false without building when the segment is missing or the cube already has this type
    /// and value; unlike the frustrum overloads it does not check that generation has finished.
    /// </summary>
    public bool BuildIgnoreDuplicates(long lnWorldX, long lnWorldY, long lnWorldZ, ushort leType, ushort leValue)
    {
        Segment lSegment = GetSegment(lnWorldX, lnWorldY, lnWorldZ);
        if (lSegment == null)
        {
            return false;
        }

        int lSegmentOffsetX = (int)(lnWorldX & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetY = (int)(lnWorldY & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetZ = (int)(lnWorldZ & (SegmentCommon.SegmentSize - 1));

        if (lSegment.GetCube(lnWorldX, lnWorldY, lnWorldZ) == leType)
            if (lSegment.GetCubeData(lnWorldX, lnWorldY, lnWorldZ).mValue == leValue)
                return false;

        return Build(lSegment, lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ, leType, leValue);
    }

    /// <summary>
    /// Resolves the segment through GetSegment and queues the change; returns false and logs a
    /// warning when no frustrum holds the position.
    /// </summary>
    public bool Build(long lnWorldX, long lnWorldY, long lnWorldZ, ushort leType, ushort leValue)
    {
        Segment lSegment = GetSegment(lnWorldX, lnWorldY, lnWorldZ);
        if (lSegment == null)
        {
            Debug.LogWarning("Build order dropped, segment null");
            return false;
        }

        int lSegmentOffsetX = (int)(lnWorldX & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetY = (int)(lnWorldY & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetZ = (int)(lnWorldZ & (SegmentCommon.SegmentSize - 1));

        return Build(lSegment, lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ, leType, leValue);
    }

    /// <summary>
    /// Same as the world-coordinate Build but looks only in the given frustrum and skips segments
    /// still generating; nothing is returned.
    /// </summary>
    public void Build(WorldFrustrum frustrum, long x, long y, long z, ushort leType, ushort leValue)
    {
        Segment lSegment = frustrum.GetSegment(x, y, z);
        if (lSegment == null || !lSegment.mbInitialGenerationComplete)
        {
            if (lSegment == null)
                Debug.Log("Null segment");
            else if (!lSegment.mbInitialGenerationComplete)
                Debug.Log("mbInitialGenerationComplete false");
            return;
        }

        int lSegmentOffsetX = (int)(x & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetY = (int)(y & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetZ = (int)(z & (SegmentCommon.SegmentSize - 1));

        Build(lSegment, lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ, leType, leValue);
    }

    /// <summary>
    /// Queues a change without touching the cube arrays; the result reports whether the segment
    /// accepted the order. Empty segments are populated first so the previous type can be read.
    /// </summary>
    public bool Build(Segment segment, int x, int y, int z, ushort leType, ushort leValue)
    {
        if (segment.mbIsEmpty)
        {
            segment.PopulateEmptySegment();
        }

        ushort lePreviousType = segment.maCubes[(y << 8) + (z << 4) + x];

        BuildOrder order;

        order = new BuildOrder();
        order.x = (byte)x;
        order.y = (byte)y;
        order.z = (byte)z;
        order.type = leType;
        order.val = leValue;
        order.command = GetBuildCommand(lePreviousType, leType);

        // The segment is only marked dirty and the worker woken when the order was accepted.
        if (segment.QueueBuildOrder(ref order))
        {
            segment.mbDirty = true;
            mNodeWorkerThread.KickNodeWorkerThread();

            return true;
        }

        Debug.LogWarning("Failed to queue build order, queue full or missing");
        return false;
    }

    /// <summary>
    /// Like Build, but the order also carries leFlags.
    /// </summary>
    public bool BuildOrientation(long x, long y, long z, ushort leType, ushort leValue, byte leFlags)
    {
        Segment lSegment = GetSegment(x, y, z);
        if (lSegment == null)
        {
            return false;
        }

        int lSegmentOffsetX = (int)(x & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetY = (int)(y & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetZ = (int)(z & (SegmentCommon.SegmentSize - 1));

        return BuildOrientation(lSegment, lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ, leType, leValue, leFlags);
    }

    /// <summary>
    /// Frustrum-only lookup that also refuses segments still generating, returning false for both
    /// cases.
    /// </summary>
    public bool BuildOrientation(WorldFrustrum frustrum, long x, long y, long z, ushort leType, ushort leValue, byte leFlags)
    {
        Segment lSegment = frustrum.GetSegment(x, y, z);
        if (lSegment == null || !lSegment.mbInitialGenerationComplete)
        {
            if (lSegment == null)
                Debug.Log("Null segment");
            else if (!lSegment.mbInitialGenerationComplete)
                Debug.Log("mbInitialGenerationComplete false");
            return false;
        }

        int lSegmentOffsetX = (int)(x & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetY = (int)(y & (SegmentCommon.SegmentSize - 1));
        int lSegmentOffsetZ = (int)(z & (SegmentCommon.SegmentSize - 1));

        return BuildOrientation(lSegment, lSegmentOffsetX, lSegmentOffsetY, lSegmentOffsetZ, leType, leValue, leFlags);
    }

    /// <summary>
    /// Same as Build(Segment, ...) with flags; a full queue returns false without a warning.
    /// </summary>
    public bool BuildOrientation(Segment segment, int x, int y, int z, ushort leType, ushort leValue, byte leFlags)
    {
        if (segment.mbIsEmpty)
        {
            segment.PopulateEmptySegment();
        }
        ushort lePreviousType = segment.maCubes[(y << 8) + (z << 4) + x];

        BuildOrder order;

        order = new BuildOrder();
        order.x = (byte)x;
        order.y = (byte)y;
        order.z = (byte)z;
        order.type = leType;
        order.val = leValue;
        order.flag = leFlags;
        order.command = GetBuildCommand(lePreviousType, leType);

        if (segment.QueueBuildOrder(ref order))
        {
            segment.mbDirty = true;
            mNodeWorkerThread.KickNodeWorkerThread();
            return true;

        }

        return false;
    }

    /// <summary>
    /// Sets the cube to air in the array straight away and queues a matching order, returning the
    /// type that was there. The array change stays even if the order is refused.
    /// </summary>
    public ushort Dig(Segment selectBlockSegment, int x, int y, int z)
    {
        int aCubeIndex = (y << 8) + (z << 4) + x;
        ushort lePreviousType = selectBlockSegment.maCubes[aCubeIndex];
        selectBlockSegment.maCubes[aCubeIndex] = AirCubeType;

        BuildOrder order;

        order = new BuildOrder();
        order.x = (byte)x;
        order.y = (byte)y;
        order.z = (byte)z;
        order.type = AirCubeType;
        order.val = 0;
        order.command = GetBuildCommand(lePreviousType, AirCubeType);

        if (selectBlockSegment.QueueBuildOrder(ref order))
        {
            selectBlockSegment.mbDirty = true;
            mNodeWorkerThread.KickNodeWorkerThread();
        }
        return lePreviousType;
    }

    /// <summary>
    /// Takes an unmasked position and keeps only the cube index within the segment on each axis;
    /// digging into air is logged but still queued.
    /// </summary>
    public ushort Dig(Segment selectBlockSegment, Vector3 selectBlockPos)
    {
        int x = ((int)selectBlockPos.x) & (SegmentCommon.SegmentSize - 1);
        int y = ((int)selectBlockPos.y) & (SegmentCommon.SegmentSize - 1);
        int z = ((int)selectBlockPos.z) & (SegmentCommon.SegmentSize - 1);

        int aCubeIndex = (y << 8) + (z << 4) + x;
        ushort lePreviousType = selectBlockSegment.maCubes[aCubeIndex];

        if(lePreviousType == AirCubeType){
            Debug.Log("Dig command just dug into air?!");
        }

        selectBlockSegment.maCubes[aCubeIndex] = AirCubeType;

        BuildOrder order;

        order = new BuildOrder();
        order.x = (byte)x;
        order.y = (byte)y;
        order.z = (byte)z;
        order.type = AirCubeType;
        order.val = 0;
        order.command = GetBuildCommand(lePreviousType, AirCubeType);

        if (selectBlockSegment.QueueBuildOrder(ref order))
        {
            selectBlockSegment.mbDirty = true;
            mNodeWorkerThread.KickNodeWorkerThread();
        }
        return lePreviousType;
    }

    /// <summary>
    /// Maps the change to a command from whether each type is transparent or hollow. From
    /// transparent: to transparent is no change, anything else is air to solid. From hollow: to
    /// transparent is solid to air, to hollow is no change, otherwise air to solid. From any other
    /// type: to transparent or hollow is solid to air, otherwise no change.
    /// </summary>
    private Byte GetBuildCommand(ushort oldCube, ushort newCube)
    {
        if (CubeHelper.IsCubeTransparent(oldCube))
        {
            if (CubeHelper.IsCubeTransparent(newCube))
                return BuildCmdNoChange;

            return BuildCmdAirToSolid;
        }

        if (CubeHelper.IsCubeHollow(oldCube))
        {
            if (CubeHelper.IsCubeTransparent(newCube))
                return BuildCmdSolidToAir;

            if (CubeHelper.IsCubeHollow(newCube))
                return BuildCmdNoChange;

            return BuildCmdAirToSolid;
        }

        if (CubeHelper.IsCubeTransparent(newCube) || CubeHelper.IsCubeHollow(newCube))
        {
            return BuildCmdSolidToAir;
        }

        return BuildCmdNoChange;
    }

    public void SetTestObject(Vector3 point)
    {
        if (testObject != null)
        {
            testObject.transform.position = point;
        }
    }

    /// <summary>
    /// Reaches through the disk thread, so it needs StartGame to have created mDiskThread.
    /// </summary>
    public static string GetWorldPath()
    {
        return instance.mDiskThread.mDiskProcessor.mArchiver.mWorldPath;
    }

    public void SaveWorldSettings()
    {
        DiskWorld.WriteWorldSettings(mWorldData);
    }

    /// <summary>
    /// An index inside the discovered worlds selects that world's path; past the end, indexes 0 to
    /// 9 fall back to fixed directory names, and other values leave the directory unchanged.
    /// </summary>
    private void SetWorldDirFromIndex(int lnIndex)
    {
        if (lnIndex < mTScreenWorlds.Length)
        {
            DiskArchiver.DEBUG_WORLD_DIR = mTScreenWorlds[lnIndex].mPath;
            return;
        }

        if (lnIndex == 0)
            DiskArchiver.DEBUG_WORLD_DIR = "World";

        if (lnIndex == 1)
            DiskArchiver.DEBUG_WORLD_DIR = "Happyville";

        if (lnIndex == 2)
            DiskArchiver.DEBUG_WORLD_DIR = "Blockland";

        if (lnIndex == 3)
            DiskArchiver.DEBUG_WORLD_DIR = "Voxton";

        if (lnIndex == 4)
            DiskArchiver.DEBUG_WORLD_DIR = "Cubeford";

        if (lnIndex == 5)
            DiskArchiver.DEBUG_WORLD_DIR = "Hexahedronland";

        if (lnIndex == 6)
            DiskArchiver.DEBUG_WORLD_DIR = "My First Fortress";

        if (lnIndex == 7)
            DiskArchiver.DEBUG_WORLD_DIR = "Coalville";

        if (lnIndex == 8)
            DiskArchiver.DEBUG_WORLD_DIR = "DeepTown";

        if (lnIndex == 9)
            DiskArchiver.DEBUG_WORLD_DIR = "Robin's World";

    }

    /// <summary>
    /// Console command taking three whole-number coordinates relative to the default offset, so "0
    /// 0 0" goes to mDefaultOffset on each axis.
    /// </summary>
    public static void Teleport(string parameters)
    {
        if (!WorldScript.instance.mbPlayerSpawned)
        {
            Console.Log("No player!");
            return;
        }
        // The split output goes through ConsoleHelper.Filter before the argument count is checked.
        string[] commands = parameters.Split();
        commands = ConsoleHelper.Filter(commands);

        if (commands.Length != 3)
        {
            Console.Log("usage: teleport <x> <y> <z>, where 0,0,0 is spawn");
            return;
        }

        long aX;
        long aY;
        long aZ;
        // Short-circuit evaluation stops at the first bad coordinate, so only that one is
        // reported.
        if (!ParseCoord(commands[0], out aX) ||
            !ParseCoord(commands[1], out aY) ||
            !ParseCoord(commands[2], out aZ))
        {
            return;
        }

        aX += WorldScript.mDefaultOffset;
        aY += WorldScript.mDefaultOffset;
        aZ += WorldScript.mDefaultOffset;

        WorldScript.instance.TeleportPlayer(aX, aY, aZ);
    }

    /// <summary>
    /// Reports false and logs the text when it is not a number; coord is 0 in that case.
    /// </summary>
    private static bool ParseCoord(string command, out long coord)
    {
        coord = 0L;
        try
        {
            coord = long.Parse(command);
        }
        catch (FormatException)
        {
            Console.Log("coordinate argument could not be parsed: '" + command + "'");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Console command that sets the paint value used for the player's current build type.
    /// </summary>
    public static void Paint(string parameters)
    {
        string[] commands = parameters.Split();
        commands = ConsoleHelper.Filter(commands);

        if (commands.Length != 3)
        {
            Console.Log("usage: paint <r> <g> <b>");
            return;
        }

        int aColor1 = ParseColor(commands[0]);
        int aColor2 = ParseColor(commands[1]);
        int aColor3 = ParseColor(commands[2]);
        // ParseColor has already logged the reason for any -1.
        if (aColor1 == -1 || aColor2 == -1 || aColor3 == -1)
        {
            return;
        }

        ushort aCubetype = WorldScript.instance.localPlayerInstance.mBuildType;
        if (CubeHelper.IsPaintable(aCubetype))
        {
            // Packs three 4-bit channels into 12 bits as r << 8 + g << 4 + b, e.g. 15 8 0 gives
            // 3840 + 128 + 0 = 3968.
            WorldScript.instance.localPlayerInstance.mBuildValue = (ushort)((aColor1 << 8) + (aColor2 << 4) + aColor3);
            Console.Log("Paint color set for: " + TerrainData.mEntries[aCubetype].Name);
        }
        else
        {
            Console.Log(TerrainData.mEntries[aCubetype].Name + " is not paintable!");
        }
    }

    /// <summary>
    /// Returns the channel from 0 to 15, or -1 after logging when the text is not a number or out
    /// of range.
    /// </summary>
    private static int ParseColor(string command)
    {
        int color = -1;
        try
        {
            color = Int32.Parse(command);
        }
        catch (FormatException)
        {
            Console.Log("color argument could not be parsed: '" + command + "'");
            return -1;
        }

        if (color < 0 || color > 15)
        {
            Console.Log("color argument out of range, use range 0 to 15 only!");
            return -1;
        }

        return color;
    }

    /// <summary>
    /// Console command that works only in survival mode with a spawned player; it calls Die on the
    /// player's SurvivalPlayerScript component.
    /// </summary>
    public static void Kill()
    {
        if (meGameMode != eGameMode.eSurvival)
        {
            Console.Log("Only works in survival.");
            return;
        }

        if (!WorldScript.instance.mbPlayerSpawned)
        {
            Console.Log("No player!");
            return;
        }

        WorldScript.instance.localPlayerInstance.GetComponent<SurvivalPlayerScript>().Die();
    }
}
