/*
 * Tracks achievement state for the game and mirrors it to Steam through the ManagedSteam wrapper.
 * Start builds an array indexed by the eAchievements enum and fills in the entries it registers.
 * Gameplay code then calls the check and unlock methods, which set the local Achieved flag and,
 * when Steam is initialised, report the achievement under the enum member's name. Update makes one
 * pass once Steam user data and all three PlayerStats received flags are ready: it reads stats,
 * uploads a combined build total to a leaderboard and stores play counters. The static instance is
 * assigned in Start, so callers must not use it before then.
 */
using System;
using UnityEngine;
using ManagedSteam.SteamV002;

public class Achievements : MonoBehaviour {

    public static Achievements instance = null;

    /// <summary>
    /// Indexed by (int)eAchievements and sized to eNumAchievements in Start. Entries never passed
    /// to AddAchievement keep struct defaults: null name, value 0, goal 0, not achieved.
    /// </summary>
    public Achievement[] maAchievements;

    /// <summary>
    /// Latch that makes Update's stat-reading pass run only once for the life of this component.
    /// </summary>
    private bool mbGrabbedStatus = false;

    //Global steam
    public static long GlobalBlocksBuilt;
    /// <summary>
    /// Static so other code can read the Steam global counts after Update fills them; both stay 0
    /// until then.
    /// </summary>
    public static long GlobalMeteors;

    //user steam
    int SteamBlocksBuilt = 0;

    int mnUpdates = 0;

    /// <summary>
    /// Local meteor count that Update seeds from the Steam stat; ExplodedMeteor increments it only
    /// while it isn't -1.
    /// </summary>
    int mnMeteorsExploded = 0;
    int SteamBuild2Me = 0;
    int SteamSuperBuilt = 0;
    int SteamCopyPaste = 0;

    /// <summary>
    /// Limits for the length checks in AddAchievement; exceeding them only logs an error, and the
    /// entry is still stored.
    /// </summary>
    int mnMaxAchievementNameLen = 999;
    int mnMaxAchievementDescLen = 999;

    public struct Achievement {
        public Boolean Achieved;
        public string mName;
        public string mDescription;
        public int mnValue;
        public string mnUniqueString;
        /// <summary>
        /// Threshold read by the three-argument UnlockAchievement: -1 from the shorter
        /// AddAchievement overloads, 0 for entries that are never registered.
        /// </summary>
        public int mnGoal;
    };

    /// <summary>
    /// Each member's integer value is its array index, and its ToString() name is the name sent to
    /// the Steam stat and achievement calls. Reordering members shifts indices, and renaming one
    /// changes what Steam is asked for. eNumAchievements must stay last because it sizes the array
    /// and bounds the loops.
    /// </summary>
    public enum eAchievements {
        eCreatedAWorld = 0,
        ePerfectionist,
        eAboveAndBeyond, //bought game thorugh playpass
        eMindTheGap, //death by falling
        eThumbsUp, //liked 50 worlds
        eOtherWordlyTourist, //visited 50 worlds
        eIndustrialRevolution,
        eSeeingDouble,
        eHomage, //travel more than one kilometer in a cart
        eWithFriendsLikeThese,
        ePajitnovComplex, // build more than 50,000 blocks
        eDemolitionMan,
        eLazyTourist, //travel more than a km on a conveyor
        eFreshAirIsOverrated, //played for over 6 hours straight
        eToInfinityAndBeyond, //find the jetpack and fly to the sky
        eWorkingClass, //place more than one hundreds blocks in someone elses world
        eBigVersionLittleVersion, //place a custom block anywhere
        eHouseOfPain, //bounce on a trampoline more than 1000 times 
        eBlockaholic, //24 hours of play time
        eMilkNoSugar, //reach the Obscure rank
        eHelpinNoobs, //vote on 10 worlds ranked Obscure or less
        eVarietyIsTheSpiceOfLife,
        eFullyLoaded,
        eRelicHunter,
        eIAmLegend, // become a legend
        eForeman,
        eSwissCheese,
        eUploadAWorld,
        eSpelunking,
        eRabbitHole,
        eHell,
        eSevenDwarves, // build each w/shop
        eJoinMileHighClub,
        eDownloadAWorld,
        ePlaceALight,
        eControlWeather,
        eUsePaintGun,
        eSaveADesign,
        eDayOne,
        eLoyalFan,
        eDeepBlue,
        eVoxelInParticular,
        eSphereSuperBuild,
        eCubeSuperBuild,
        eCylinderSuperBuild,
        eMeteorite,
        eWorkingNightAndDay,
        eSurvive,
        eSurviveDeath,
        ePlacedFirstOreExtractor,
        eSolarMK2,
        eHeaterMK2,
        eStartedT2,
        eMasteredT2,
        eExtractedOre,
        eNumAchievements //always last
    };

    void Start() {
        instance = this;
        // Allocating a new array here resets every entry, so any unlock flags from an earlier
        // Start are lost.
        maAchievements = new Achievement[(int)eAchievements.eNumAchievements];

        // Registers eCreatedAWorld through eSwissCheese (indices 0 to 26). Later members such as
        // eSpelunking and eSevenDwarves are still unlocked by methods below but keep default
        // entries.
        AddAchievement(eAchievements.eCreatedAWorld, "Genesis", "Created A FortressCraft World", 10);
        AddAchievement(eAchievements.ePerfectionist, "Perfectionist", "Unlocked all FortressCraft Achievements", 50);
        AddAchievement(eAchievements.eAboveAndBeyond, "Above And Beyond", "Purchased the game using the PlayPass", 25);
        AddAchievement(eAchievements.eMindTheGap, "Mind The Gap", "Die by falling", 15);
        AddAchievement(eAchievements.eThumbsUp, "Thumbs Up", "Liked 50 worlds", 25);
        AddAchievement(eAchievements.eOtherWordlyTourist, "Other-worldly Tourist", "Visted 50 worlds", 25);
        AddAchievement(eAchievements.eIndustrialRevolution, "Industrial Revolution","Make a fully working factory", 25);
        AddAchievement(eAchievements.eSeeingDouble, "Seeing double", "Use the copy and paste tool", 25);
        AddAchievement(eAchievements.eHomage, "Homage", "Travel more than 1km in a minecart", 25);
        AddAchievement(eAchievements.eWithFriendsLikeThese, "With friends like these...", "Have 3 or more friends in your world", 50);
        AddAchievement(eAchievements.ePajitnovComplex, "Pajitnov Complex", "Build more than 50,000 blocks", 25);
        AddAchievement(eAchievements.eDemolitionMan, "Demolition Man", "Blow up more than 1,000,000 blocks with TNT", 25);
        AddAchievement(eAchievements.eLazyTourist, "Lazy Tourist", "Travel more than 1km on a conveyor", 25);
        AddAchievement(eAchievements.eFreshAirIsOverrated, "Fresh Air Is Overrated", "Play for more than 6 hours straight", 35);
        AddAchievement(eAchievements.eToInfinityAndBeyond, "To Infinity And Beyond", "Find the jetpack and fly to the sky", 15);
        AddAchievement(eAchievements.eWorkingClass, "Working Class", "Place more than 100 blocks in someone else's world", 40);
        AddAchievement(eAchievements.eBigVersionLittleVersion, "Big Version. Little Version!", "Place a custom block", 50);
        AddAchievement(eAchievements.eHouseOfPain, "House Of Pain", "Bounce on a trampoline more than 1,000 times", 10);
        AddAchievement(eAchievements.eBlockaholic, "Blockaholic", "Amass 24 hours total play time", 50);
        AddAchievement(eAchievements.eMilkNoSugar, "Milk, no sugar", "Reach the Obscure rank", 25);
        AddAchievement(eAchievements.eHelpinNoobs, "Helpin' Noobs", "Vote on 10 worlds ranked Obscure or less", 50);
        AddAchievement(eAchievements.eVarietyIsTheSpiceOfLife, "Variety is the spice of life", "Build 1 of each block", 25);
        AddAchievement(eAchievements.eFullyLoaded, "Fully loaded", "Use up all the custom slots", 50);
        AddAchievement(eAchievements.eRelicHunter, "Relic hunter", "Find all the relics", 50);
        AddAchievement(eAchievements.eIAmLegend, "I am Legend", "Make it to Legendary rank", 150);
        AddAchievement(eAchievements.eForeman, "Foreman", "Build 1,000 blocks using the Li'l Builder", 50);
        AddAchievement(eAchievements.eSwissCheese, "SwissCheese", "Remove 1,000 blocks using the Li'l Digger", 50);

        // Each registered entry adds its mnValue and each unregistered one adds 0, while the
        // logged count is all 55 enum members.
        int nTotal = 0;
        for (int i = 0; i < (int)eAchievements.eNumAchievements; i++) {
            nTotal += maAchievements[i].mnValue;
        }
        Debug.Log("Achievement Manager configured " + (int)eAchievements.eNumAchievements + " achievements, totalling " + nTotal);

    }

    /// <summary>
    /// Chains through the five-argument overload, which adds goal -1, so AddAchievement(x, name,
    /// desc, 10) stores the placeholder string and mnGoal -1.
    /// </summary>
    void AddAchievement(eAchievements lAch, string lName, string lDesc, int lnValue) {
        AddAchievement(lAch, lName, lDesc, lnValue, "NO UNIQUE STRING");
    }
    /// <summary>
    /// Overwrites every field at the enum's index, so registering the same member twice keeps only
    /// the second call's values.
    /// </summary>
    void AddAchievement(eAchievements lAch, string lName, string lDesc, int lnValue, string lnUniqueString, int lnTargetValue) {
        if (lName.Length > mnMaxAchievementNameLen) {
            Debug.LogError(lName + " is too long!");
        }
        if (lDesc.Length > mnMaxAchievementDescLen) {
            Debug.LogError(lName + " is too long!");
        }
        int i = (int)lAch;
        maAchievements[i].Achieved = false;
        maAchievements[i].mName = lName;
        maAchievements[i].mDescription = lDesc;
        maAchievements[i].mnValue = lnValue;
        maAchievements[i].mnUniqueString = lnUniqueString;
        maAchievements[i].mnGoal = lnTargetValue;
    }
    void AddAchievement(eAchievements lAch, string lName, string lDesc, int lnValue, string lnUniqueString) {
        AddAchievement(lAch, lName, lDesc, lnValue, lnUniqueString, -1);
    }
    /// <summary>
    /// Thresholds double, so one call can unlock several achievements: -4000 passes -1600 and -3200
    /// but not -6400, unlocking eSpelunking and eRabbitHole. Values from -1600 to 1600 unlock
    /// nothing. Repeat calls are harmless because UnlockAchievement skips entries that are already
    /// achieved.
    /// </summary>
    public void CheckDepthBasedAchievements(int lnDepth) {
        if (lnDepth > 1600) {
            UnlockAchievement(eAchievements.eJoinMileHighClub, false);
        }
        if (lnDepth < -1600) {
            UnlockAchievement(eAchievements.eSpelunking, false);
        }
        if (lnDepth < -3200) {
            UnlockAchievement(eAchievements.eRabbitHole, false);
        }
        if (lnDepth < -6400) {
            UnlockAchievement(eAchievements.eHell, false);
        }
    }
    /// <summary>
    /// bSevenWorkshopsBuilt starts true and is cleared by any unachieved entry other than
    /// ePerfectionist itself. Unregistered entries count too, so they must be unlocked at runtime
    /// before ePerfectionist can unlock.
    /// </summary>
    public void CheckAchievements(bool lbLoadTime) {
        bool bSevenWorkshopsBuilt = true;
        for (int i = 0; i < (int)eAchievements.eNumAchievements - 1; i++) {
            if (i == (int)eAchievements.ePerfectionist) {
                continue;
            }
            if (!maAchievements[i].Achieved) {
                bSevenWorkshopsBuilt = false;
            }
        }
        if (bSevenWorkshopsBuilt) {
            UnlockAchievement(eAchievements.ePerfectionist, false);
        }
    }

    public void UpdateAchievement(eAchievements ThisAch, bool lbLoadTime, int lnProgress) {
    }
    /// <summary>
    /// Sends lnValue as a Steam stat named after the enum member, so eExtractedOre becomes stat
    /// "eExtractedOre". It does not call StoreStats, so the value is committed only when a later
    /// StoreStats runs, such as the one in UnlockAchievement or Update. Without Steam it only
    /// increments mnUpdates.
    /// </summary>
    public void AchievementProgress(eAchievements lAch, uint lnValue) {
        if (Steamworks.SteamInitialised) {
            Steamworks.SteamInterface.Stats.SetStat(lAch.ToString(), lnValue);
        }
        mnUpdates++;
    }
    /// <summary>
    /// Polled every frame but does its work once: mbGrabbedStatus is set at the start of the pass,
    /// so no later frame repeats it.
    /// </summary>
    public void Update() {
        if (Steamworks.ObtainedUserData) {

            if (!mbGrabbedStatus && PlayerStats.mbGlobalStatsReceivedFromSteam && PlayerStats.mbUserStatsReceivedFromSteam && PlayerStats.mbLeaderboardsReceivedFromSteam) {
                mbGrabbedStatus = true;
                PlayerStats.stats.GetGlobalStat("globalblocksbuilt", out GlobalBlocksBuilt);
                int SteamBlocksDeleted;
                PlayerStats.stats.GetStat("blocksdeleted", out SteamBlocksDeleted);

                PlayerStats.stats.GetStat("blocksbuilt", out SteamBlocksBuilt);

                int nSteamDetailBlocks = -1;
                PlayerStats.stats.GetStat("detailsbuilt", out nSteamDetailBlocks);
                Debug.Log("User has built " + nSteamDetailBlocks + " detail blocks by hand");

                int ntimesPlayed;
                PlayerStats.stats.GetStat("timesplayed", out ntimesPlayed);
                // Counts the current session; the incremented value is written back as
                // "timesplayed" below.
                ntimesPlayed++;

                mnMeteorsExploded = -1;
                PlayerStats.stats.GetStat("meteorsexploded", out mnMeteorsExploded);
                PlayerStats.stats.GetStat("Build2Me", out SteamBuild2Me);
                PlayerStats.stats.GetStat("SuperBuilt", out SteamSuperBuilt);
                PlayerStats.stats.GetStat("CopyPaste", out SteamCopyPaste);

                // Leaderboard score is the sum of four user stats, for example 1000 built + 200
                // Build2Me + 50 SuperBuilt + 30 CopyPaste = 1280.
                int nBuildTotal = SteamBlocksBuilt + SteamBuild2Me + SteamSuperBuilt + SteamCopyPaste;

                long GlobalBlocksBuilt2 = -1;
                PlayerStats.stats.GetGlobalStat("blocksbuilt", out GlobalBlocksBuilt2);

                int[] lArray = new int[1];
                // With KeepBest, Steam keeps the higher of this score and any earlier one, so
                // uploading every session never lowers the entry.
                Steamworks.SteamInterface.Stats.UploadLeaderboardScore(PlayerStats.BlocksBuiltLeaderBoardHandle, ManagedSteam.SteamTypes.LeaderboardUploadScoreMethod.KeepBest, nBuildTotal, lArray);
                Debug.LogWarning("Uploading " + nBuildTotal + " to leaderboard");

                long lGlobalMeteors = -1;
                PlayerStats.stats.GetGlobalStat("meteorsexploded", out lGlobalMeteors);
                GlobalMeteors = lGlobalMeteors;
                long lGlobalDetails = -1;
                PlayerStats.stats.GetGlobalStat("detailsbuilt", out lGlobalDetails);

                long lGlobalSeriousFun = -1;
                PlayerStats.stats.GetGlobalStat("timesplayed", out lGlobalSeriousFun);

                bool bIs64Bit = WorldScript.is64Bit();

                int n32Bit = 0;
                int n64Bit = 0;
                // Exactly one of the two flags is 1, recording which build the player is running.
                if (bIs64Bit) {
                    n64Bit = 1;
                }
                else {
                    n32Bit = 1;
                }

                Steamworks.SteamInterface.Stats.SetStat("timesplayed", ntimesPlayed);
                Steamworks.SteamInterface.Stats.SetStat("32bit", n32Bit);
                Steamworks.SteamInterface.Stats.SetStat("64bit", n64Bit);
                Steamworks.SteamInterface.Stats.SetStat("played", 1);

                // One StoreStats call commits all of the SetStat calls above together.
                Steamworks.SteamInterface.Stats.StoreStats();

                if (bIs64Bit) {
                    Debug.Log("Player is playing in 64 bit mode, and he has played " + ntimesPlayed + " times!");
                }
                else {
                    Debug.Log("Player is playing in 32 bit mode, and he has played " + ntimesPlayed + " times!");
                }
            }
        }

    }

    /// <summary>
    /// Each call adds one and sets the new total as a Steam stat. As with AchievementProgress, the
    /// upload waits for a later StoreStats.
    /// </summary>
    public void ExplodedMeteor() {
        if (mnMeteorsExploded == -1) {
            return;
        }
        mnMeteorsExploded++;
        if (Steamworks.SteamInitialised) {
            Steamworks.SteamInterface.Stats.SetStat("meteorsexploded", mnMeteorsExploded);
        }

    }

    /// <summary>
    /// Marks the entry achieved only when lnValue exceeds mnGoal. The uint and int are compared as
    /// long, so a goal of -1 is passed by any value including 0, while an unregistered entry's goal
    /// of 0 needs at least 1. Only the local flag changes; Steam is not contacted.
    /// </summary>
    public void UnlockAchievement(eAchievements lAch, bool lbLoadTime, uint lnValue) {
        if (lnValue > maAchievements[(int)lAch].mnGoal) {
            maAchievements[(int)lAch].Achieved = true;
            Debug.Log(maAchievements[(int)lAch].mName + " unlocked! (" + maAchievements[(int)lAch].Achieved + ")");
        }
    }

    /// <summary>
    /// The Achieved guard makes the SetAchievement and StoreStats pair run at most once per entry
    /// between Starts. The flag is set before Steam is checked, so an unlock made while Steam isn't
    /// initialised is not sent by a later call either.
    /// </summary>
    public void UnlockAchievement(eAchievements ThisAch, bool lbLoadTime) {

        if (!maAchievements[(int)ThisAch].Achieved) {
            maAchievements[(int)ThisAch].Achieved = true;
            if (Steamworks.SteamInitialised) {
                Steamworks.SteamInterface.Stats.SetAchievement(ThisAch.ToString());
                Steamworks.SteamInterface.Stats.StoreStats();
                Debug.Log("Just successfully unlocked " + ThisAch);
            }

        }
    }

    /// <summary>
    /// Queries Steam directly rather than maAchievements, so it reflects Steam's record, not this
    /// session's flags. Without Steam it logs an error and returns true.
    /// </summary>
    public bool IsAchievementUnlocked(eAchievements ThisAch) {
        if (Steamworks.SteamInitialised) {
            bool bRetVal = false;
            Steamworks.SteamInterface.Stats.GetAchievement(ThisAch.ToString(), out bRetVal);

            return bRetVal;
        }
        else {
            Debug.LogError("Please do not call this function until Steam is initialised!");
            return true;
        }
    }

    /// <summary>
    /// Sizes start at 2 and map to flag slots by subtracting two, so size 5 sets mBuiltWorkShop[3].
    /// Once slots 0 to 6 (sizes 2 to 8) are all set, eSevenDwarves unlocks. Otherwise the first
    /// missing size is logged and the method returns.
    /// </summary>
    public void BuiltWorkShop(int lnSize) {
        if (lnSize < 2) {
            return; //two is the smallest
        }
        lnSize--;
        lnSize--;
        PlayerStats.instance.mBuiltWorkShop[lnSize] = true;
        for (int i = 0; i < 7; i++) {
            if (!PlayerStats.instance.mBuiltWorkShop[i]) {
                Debug.Log("Player still needs to build workshop size " + (i + 2) + "!");
                return;
            }
        }
        UnlockAchievement(eAchievements.eSevenDwarves, false);
    }

}
