/*
 * Tracks a player's lifetime counters for building, movement and play time, keeps them in a
 * per-player Stats.dat file and mirrors them into Steam user stats. The build and delete methods
 * raise a counter, set the matching Steam stat and restart a shared upload countdown, and Update
 * calls StoreStats once that countdown runs out, so a burst of changes leads to one upload. Update
 * keeps calling Load until Steam user data is available, and the totals, play-time timer and
 * overlay toggle wait for that. Load then attaches the Steam callbacks and sends the stats
 * requests, and a failed reply sets a flag that makes Update send the requests again. Save,
 * reached through CleanUp, writes the counters back in the same order Load reads them.
 */
using UnityEngine;
using System;
using System.IO;

using ManagedSteam;
using ManagedSteam.SteamTypes;
using CallbackStructures = ManagedSteam.CallbackStructures;

public class PlayerStats : MonoBehaviour {
  [HideInInspector]
  public float DistanceTravelled;
  [HideInInspector]
  public float BlocksBuilt;
  [HideInInspector]
  public float BlocksDeleted;

  [HideInInspector]
  public float HighestAltitude;
  [HideInInspector]
  public float DeepestDepth;
  [HideInInspector]
  public float SocialPresence;
  [HideInInspector]
  public float TimesJumped;
  [HideInInspector]
  public ulong B2MeBuilds;
  [HideInInspector]
  public ulong SuperBuildTotal;
  [HideInInspector]
  public ulong CopyPasteTotal;
  [HideInInspector]
  public bool[] mBuiltWorkShop;

  [HideInInspector]
  public int DetailsBuilt;
  /// <summary>
  /// Holds the last combined total pushed to the globalblocksbuilt stat. Update compares the live
  /// sum against it, so the stat is set only when the sum changes.
  /// </summary>
  public static ulong TotalBlocksBuilt = 0;

  /// <summary>
  /// DrawStatsLine overwrites this scalar each time its row is drawn, setting it to 1 plus one
  /// hundredth per rank of the related stat.
  /// </summary>
  [HideInInspector]
  public float mrSpeedScalar = 1f;
  [HideInInspector]
  public float mrBuildDistance = 1f;
  [HideInInspector]
  public float mrJumpScalar = 1f;

  /// <summary>
  /// Ratio between successive rank thresholds: rank n starts at PowerPerRank raised to the power n.
  /// </summary>
  public float PowerPerRank = 1.175f;
  public GUIStyle Style;
  float mrSeconds;

  /// <summary>
  /// Total seconds played, which is saved to disk; the session counter beside it is not saved and
  /// starts at zero each run.
  /// </summary>
  public uint mnSecondsElapsed;
  public uint mnSecondsElapsedThisSession;
  bool mbLoadedStats = false;
  public static PlayerStats instance;

  public float mrUploadDelayTime = 5f;

  bool mbEnabled = false;

  public static int TotalLocalBlocksBuilt = 0;
  /// <summary>
  /// Seconds left before StoreStats is called. Every stat change resets it to mrUploadDelayTime and
  /// Update counts it down; being static, it is one countdown shared by all instances.
  /// </summary>
  public static float mrStatUploadDebounce;
  public void SuperBuilt(int lnCount) {
    SuperBuildTotal += (ulong)lnCount;
    
    if (Steamworks.SteamInitialised) {
      // The ulong total is cast to int for Steam, so the Steam value matches the local total only
      // while it stays within int range.
      Steamworks.SteamInterface.Stats.SetStat("SuperBuilt", (int)SuperBuildTotal);
      mrStatUploadDebounce = mrUploadDelayTime;
    }
  }

  public void CPBuilt(int lnCount) {
    CopyPasteTotal += (ulong)lnCount;
    if (Steamworks.SteamInitialised) {
      Steamworks.SteamInterface.Stats.SetStat("CopyPaste", (int)CopyPasteTotal);
      mrStatUploadDebounce = mrUploadDelayTime;
    }
  }

  public void BuiltB2Me(int lnCount) {
    B2MeBuilds+=(ulong)lnCount;
    if (Steamworks.SteamInitialised) {
      Steamworks.SteamInterface.Stats.SetStat("Build2Me", (int)B2MeBuilds);
      mrStatUploadDebounce = mrUploadDelayTime;
    }
  }

  /// <summary>
  /// Counts every block, and also counts details separately when lbDetail is set. For
  /// blocksbuilt_1k the cast applies before the integer division, so 2499 blocks gives 2.
  /// </summary>
  public void BuildABlock(bool lbDetail) {
    if (lbDetail) DetailsBuilt ++;
    BlocksBuilt++;
    if (Steamworks.SteamInitialised) {
      Steamworks.SteamInterface.Stats.SetStat("detailsbuilt", DetailsBuilt);
      Steamworks.SteamInterface.Stats.SetStat("blocksbuilt_1k", (int)BlocksBuilt/1000);
      Steamworks.SteamInterface.Stats.SetStat("blocksbuilt", (int)BlocksBuilt);
      mrStatUploadDebounce = mrUploadDelayTime;
    }
  }

  public void DeleteABlock() {
    BlocksDeleted++;
    if (Steamworks.SteamInitialised) {
      Steamworks.SteamInterface.Stats.SetStat("blocksdeleted", (int)BlocksDeleted);
      mrStatUploadDebounce = mrUploadDelayTime;
    }
  }

  // Use this for initialization
  void Start() {
    Debug.Log("***Player Stats Active***");
    mBuiltWorkShop = new bool[7];

    // Static handle to the most recently started instance.
    instance = this;
  }

  /// <summary>
  /// Returns the threshold where the stat's current rank begins, or zero for a zero stat. With the
  /// default ratio, a stat of 100 is in rank 28 and this returns 1.175^28, about 91.4.
  /// </summary>
  float GetLowerGateStat(float lrStat) {
    if (lrStat == 0) return 0;
    int lnGates = GetGatesForStat(lrStat);

    float lrVal2 = Mathf.Pow(PowerPerRank, lnGates);

    return lrVal2;
  }

  /// <summary>
  /// Returns the threshold where the next rank begins. For a stat of 100 with the default ratio
  /// this is 1.175^29, about 107.4.
  /// </summary>
  float GetUpperGateStat(float lrStat) {
    if (lrStat == 0) return 0;
    int lnGates = GetGatesForStat(lrStat);
    lnGates++;

    float lrVal2 = Mathf.Pow(PowerPerRank, lnGates);

    return lrVal2;
  }

  int GetGatesForStat(float lrStat) {
    if (lrStat == 0) return 0;
    // Rank is the logarithm in base PowerPerRank, truncated toward zero by the int cast:
    // log(100)/log(1.175) is about 28.56, giving 28. Zero is handled above because its logarithm
    // is not finite.
    int lnVal = (int)Mathf.Log(lrStat, PowerPerRank);

    return lnVal;
  }

  public static IStats stats;

  public static bool mbUserStatsReceivedFromSteam;
  public static bool mbGlobalStatsReceivedFromSteam;
  public float StatsY = 256;
  public float StatsX = 384;
  public float Gap = 48;
  public float StatsWidth = 384;
  public float BarWidth = 512;
  public float ValWidth = 128;
  public static bool mbLeaderboardsReceivedFromSteam;
  float mrY = 0f;
  bool mbStatsFailedToBeReceived;

  public static LeaderboardHandle BlocksBuiltLeaderBoardHandle;
  // Update is called once per frame
  void Update() {
    // StoreStats runs only in the frame in which the countdown crosses zero. After that nothing
    // happens until the next stat change restarts the countdown.
    if (mrStatUploadDebounce>0) {
      mrStatUploadDebounce -= Time.deltaTime;
      if (mrStatUploadDebounce<=0) {
        Steamworks.SteamInterface.Stats.StoreStats();
      }
    }
    // A failed stats callback sets this flag. The block sends all three requests again once, and
    // the callbacks set the flag again if they fail again.
    if (mbStatsFailedToBeReceived) {
      mbStatsFailedToBeReceived = false;
      stats.RequestCurrentStats();
      stats.RequestGlobalStats(0);
      stats.FindLeaderboard("BlocksBuilt");
    }
    // Until Load succeeds the frame ends here, so the totals, play time and overlay toggle wait
    // for Steam user data.
    if (!mbLoadedStats) {
      Load();
      return;
    }
    // Adds the four kinds of building: 100 hand-built, 20 Build2Me, 5 super-build and 3 copy-paste
    // give 128.
    ulong lnTot = CopyPasteTotal + SuperBuildTotal + (ulong)BlocksBuilt + B2MeBuilds;
    TotalLocalBlocksBuilt = (int)lnTot;
    if (lnTot != TotalBlocksBuilt) {
      TotalBlocksBuilt = lnTot;
      Steamworks.SteamInterface.Stats.SetStat("globalblocksbuilt", (int)lnTot);
      mrStatUploadDebounce = mrUploadDelayTime;
    }

    mrSeconds += Time.deltaTime;
    // At most one second is counted per frame and the remainder is kept, so a frame longer than a
    // second is caught up one second per later frame.
    if (mrSeconds>1) {
      mnSecondsElapsed++;
      mnSecondsElapsedThisSession++;
      mrSeconds-=1;
    }

    // Ctrl+J shows or hides the overlay that ManualGUI draws.
    if (Input.GetKeyDown(KeyCode.J)&&Input.GetKey(KeyCode.LeftControl)) {
      mbEnabled = !mbEnabled;
    }
  }

  /// <summary>
  /// Draws only while toggled on. GUI calls work only during an OnGUI pass, so the caller must
  /// invoke it from one.
  /// </summary>
  public void ManualGUI() {
    if (!mbEnabled) return;
    // Each row adds Gap to mrY, so rows stack downward from StatsY; the extra 128 below leaves a
    // blank band before the second group.
    mrY = StatsY;
    DrawStatsLine("Distance Travelled", DistanceTravelled, "Speed", ref mrSpeedScalar);
    DrawStatsLine("Blocks Built", BlocksBuilt, "Build Distance", ref mrBuildDistance);
    DrawStatsLine("Blocks Destroyed", BlocksDeleted, "Break Distance", ref mrBuildDistance);
    DrawStatsLine("Times Jumped", TimesJumped, "Jump Power", ref mrJumpScalar);

    mrY += 128;

    // Throwaway target for the ref parameter; rows with an empty attribute name return before
    // touching it.
    float lnNull = 0;
    DrawStatsLine("Deepest Depth", DeepestDepth, string.Empty, ref lnNull);
    DrawStatsLine("Highest Altitude", HighestAltitude, string.Empty, ref lnNull);
    DrawTimeLine("Time Played", mnSecondsElapsed, string.Empty, ref lnNull);
  }

  void DrawTimeLine(string lStatName, uint lSeconds, string lAttribName, ref float lAttrib) {

    Rect lrRect = new Rect(StatsX, mrY, StatsWidth, 48f);
    mrY += Gap;
    GUI.Box(lrRect, lStatName, Style);
    lrRect.x += StatsWidth;

    // Turns the count into a TimeSpan, so 3725 seconds shows as [01:02:05].
    TimeSpan lrTime = new TimeSpan(0,0,(int)lSeconds);

    GUI.Box(lrRect, "["+lrTime.ToString()+"]", Style);
    lrRect.x += ValWidth;
    lrRect.width = BarWidth;

    if (lAttribName == string.Empty) return;

  }
// draw a line with a stat, a bar showing progress towards the next rank and an action
  void DrawStatsLine(string lStatName, float lStat, string lAttribName, ref float lAttrib) {
    Rect lrRect = new Rect(StatsX, mrY, StatsWidth, 48f);
    mrY += Gap;
    GUI.Box(lrRect, lStatName, Style);
    lrRect.x += StatsWidth;

    GUI.Box(lrRect, "["+lStat.ToString("F0")+"]", Style);
    lrRect.x += ValWidth;

    lrRect.width = BarWidth;

    // Rows without an attribute name stop after the name and value boxes.
    if (lAttribName == string.Empty) return;

    GUI.color = Color.red;

    string lVal = string.Empty;

    // Finds progress within the current rank. For a stat of 100, lnLow is 91 and lnHigh is 107, so
    // 9 of 16 gives a ratio of 0.5625 and 36 bar characters out of a full 64.
    int lnLow = (int)GetLowerGateStat(lStat);
    int lnHigh = (int)GetUpperGateStat(lStat);

    int lnDiff = lnHigh-lnLow;
    int lnVal = (int)lStat-lnLow;

    float lrRatio = (float)lnVal / (float)lnDiff;
    // When both truncated thresholds are equal, as for a stat of 1 where they are 1 and 1.175, the
    // ratio is forced to 0 instead of dividing by zero.
    if (lnDiff == 0) lrRatio = 0;

    for (int i=0;i<(64f*lrRatio);i++) {
      lVal+="|";
    }

    GUI.Label(lrRect, lVal, Style);
    GUI.color = Color.white;

    lrRect.x += BarWidth;
    lrRect.width = StatsWidth;
    GUI.Box(lrRect, lAttribName, Style);

    lrRect.x += StatsWidth;
    // The box shows the scalar as a percentage before the scalar is replaced with 1 plus 1% per
    // rank. Rank 28 sets 1.28, which appears as 128% on the next draw.
    lAttrib = lAttrib * 100;
    GUI.Box(lrRect, "["+lAttrib.ToString("F0")+"%]", Style);
    lrRect.x += BarWidth;
    GUI.Box(lrRect, "[X%]", Style);

    lAttrib = 1.0f+GetGatesForStat(lStat)*0.01f;
  }

  // Load from disk
  void Load() {
    // Returns without marking the stats loaded, so Update calls Load again every frame until Steam
    // user data has been obtained.
    if (!Steamworks.ObtainedUserData) return;

    Debug.Log("**** PLAYER STATS LOADING ****");

    string lsDir = PlayerWorldSettings.CheckAndCreatePlayerDirectory();

    string lsFileName = lsDir+Path.DirectorySeparatorChar+"Stats.dat";
    // No file means nothing has been saved yet; the counters keep their defaults and loading
    // still completes.
    if (!File.Exists(lsFileName)) {
      Debug.Log("Didn't load stats, as stats file "+lsFileName+" is missing!");
    } else {

    System.IO.Stream stream = System.IO.File.Open(lsFileName, System.IO.FileMode.Open);
    if (stream == null) {
      Debug.Log ("Null stream - first run?");
      return;
    }
    BinaryReader reader = new BinaryReader(stream);

    // Field order and types must match Save exactly: seven floats, a uint, three ulongs, seven
    // bools and an int, 67 bytes in all.
    try {
      DistanceTravelled = reader.ReadSingle();
      BlocksBuilt = reader.ReadSingle();
      BlocksDeleted = reader.ReadSingle();

      HighestAltitude = reader.ReadSingle();
      DeepestDepth = reader.ReadSingle();
      SocialPresence = reader.ReadSingle();
      TimesJumped = reader.ReadSingle();
      mnSecondsElapsed = reader.ReadUInt32();
      B2MeBuilds = reader.ReadUInt64();
      SuperBuildTotal = reader.ReadUInt64();
      CopyPasteTotal = reader.ReadUInt64();
      for (int i=0;i<7; i++) {
        mBuiltWorkShop[i] = reader.ReadBoolean();
      }

      DetailsBuilt = reader.ReadInt32();
    }
    catch (Exception e) {
      // On a short or corrupt file, reading stops at the failing field. Fields already read keep
      // their new values, the rest keep their old ones, and loading still counts as done.
      Debug.Log ("Error reading stats file. Did the version just change?"+e.Message);
    }
    reader.Close();
    }

    // Set even when the file is missing or unreadable, so Load never runs again and the Steam
    // requests below are sent from here once per run.
    mbLoadedStats = true;

    Debug.Log("Read back stats ok. Player has built"+BlocksBuilt+" blocks so far, and deleted "+BlocksDeleted+" blocks");

    Debug.Log("**** Requesting Steam Stats ****");
    mbUserStatsReceivedFromSteam = false;
    mbGlobalStatsReceivedFromSteam = false;
    mbLeaderboardsReceivedFromSteam = false;
    stats = Steamworks.SteamInterface.Stats;
    stats.UserStatsReceived += UserStatsReceived;
    stats.GlobalStatsReceived += GlobalStatsReceived;
    stats.LeaderboardFindResult+=LeaderboardFound;

    mbStatsFailedToBeReceived = false;
    stats.RequestCurrentStats();
    stats.RequestGlobalStats(0);
    stats.FindLeaderboard("BlocksBuilt");
    stats.UserStatsStored += UserStatsStored;

  }
  // Save the stats to disk, used when we're closing the game
  void Save() {
    Debug.Log("Saving PlayerStats");

    // Nothing is written unless Steam user data was obtained, the same condition Load waits for.
    // StoreStats pushes pending values to Steam before the local file is written.
    if (Steamworks.ObtainedUserData) {
      if (Steamworks.SteamInterface==null) {Debug.Log ("Steamworks.SteamInterface is null"); return;}
      if (Steamworks.SteamInterface.Stats==null) {Debug.Log ("Steamworks.SteamInterface.Stats is null"); return;}
      Steamworks.SteamInterface.Stats.StoreStats();

      Debug.Log("Checking Dir...");

      string lsDir = PlayerWorldSettings.CheckAndCreatePlayerDirectory();

      string lsFileName = lsDir+Path.DirectorySeparatorChar+"Stats.dat";

      // FileMode.Create truncates any existing file, so the file holds only the current record.
      System.IO.Stream stream = System.IO.File.Open(lsFileName, System.IO.FileMode.Create);

      Debug.Log("File opened, and saving to ["+lsFileName+"]");

      BinaryWriter writer = new BinaryWriter(stream);
      writer.Write(DistanceTravelled);
      writer.Write(BlocksBuilt);
      writer.Write(BlocksDeleted);
      writer.Write(HighestAltitude);
      writer.Write(DeepestDepth);
      writer.Write(SocialPresence);
      writer.Write(TimesJumped);
      writer.Write(mnSecondsElapsed);
      writer.Write(B2MeBuilds);
      writer.Write(SuperBuildTotal);
      writer.Write(CopyPasteTotal);
      for (int i=0;i<7;i++) {
        writer.Write (mBuiltWorkShop[i]);
      }

      writer.Write(DetailsBuilt);

      Debug.Log ("Save complete, closing");
      writer.Close();
      stream.Close();
      Debug.Log ("Save finished ok");
    }
    
  }

  public void CleanUp() {
    Save();
  }

  void GlobalStatsReceived(CallbackStructures.GlobalStatsReceived value, bool ioFailure) {
    Debug.Log("GLOBAL STATS RECEIVED OK!");
    // Global stats are marked as received even when the request failed. A reply counts as failed,
    // and triggers the retry in Update, only when its GameID equals this app's ID and its result
    // is not OK.
    mbGlobalStatsReceivedFromSteam = true;
    if (value.GameID == Steamworks.SteamInterface.AppID && value.Result != Result.OK) {
      Debug.LogWarning("Failed to download global stats."+value.Result.ToString());
      mbStatsFailedToBeReceived = true;
      return;
    }
  }

  void UserStatsReceived(CallbackStructures.UserStatsReceived value) {
    Debug.Log("value.GameID: "+value.GameID.ToString()+"; Steamworks.SteamInterface.AppID: "+Steamworks.SteamInterface.AppID.ToString());
    Debug.Log("value.Result: "+value.Result);
    // A reply whose GameID differs from this app's ID skips this branch and is recorded as
    // received.
    if (value.GameID == Steamworks.SteamInterface.AppID && value.Result != Result.OK) {
      Debug.LogError("Failed to download stats.");
      mbStatsFailedToBeReceived = true;
      return;
    }
    
    Debug.Log("USER STATS RECEIVED OK!");
    mbUserStatsReceivedFromSteam = true;
  }

  void UserStatsStored(CallbackStructures.UserStatsStored value) {
    Debug.Log("UserStatsStored!");
    // Make sure it worked
    if (value.GameID == Steamworks.SteamInterface.AppID) {
      if (value.Result == Result.OK)
        Debug.LogWarning("***Stats saved to the server successfully.***");
      else
        Debug.LogWarning("Failed to save stats to the server.");
    }
  }

  void LeaderboardFound(CallbackStructures.LeaderboardFindResult lVal, bool ioFailure) {
    // Keeps the leaderboard handle from the find reply in a static field and marks leaderboards as
    // received.
    mbLeaderboardsReceivedFromSteam = true;
    BlocksBuiltLeaderBoardHandle = lVal.Leaderboard;
  }

}
