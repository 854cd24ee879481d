// Stands in for the Steam wrapper (ManagedSteam): user stats, achievements and leaderboards. Each user's
// values are kept in "stats/<SteamID>.txt" under the stand-in's folder (see Steam.cs), one "kind name value"
// line each; global stats are the sums over every user file on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
    public class IStats
    {
        public event Action<UserStatsReceived> UserStatsReceived;
        public event Action<UserStatsStored> UserStatsStored;
        public event Action<GlobalStatsReceived, bool> GlobalStatsReceived;
        public event Action<LeaderboardFindResult, bool> LeaderboardFindResult;

        readonly Steam mSteam;
        readonly string mFile;
        readonly object mLock = new object();
        // Keyed "stat name", "achievement name" and "leaderboard name".
        readonly Dictionary<string, long> mValues;
        Dictionary<string, long> mGlobal = new Dictionary<string, long>();
        readonly List<string> mLeaderboards = new List<string>();

        internal IStats(Steam steam, SteamID user)
        {
            mSteam = steam;
            mFile = Path.Combine(Steam.Folder("stats"), user + ".txt");
            mValues = Read(mFile);
        }

        public bool SetStat(string name, long value) { return Set("stat " + name, value); }
        public bool SetAchievement(string name) { return Set("achievement " + name, 1); }

        public bool GetStat(string name, out int value)
        {
            long stored;
            bool found;
            lock (mLock) found = mValues.TryGetValue("stat " + name, out stored);
            value = (int)stored;
            return found;
        }

        public bool GetAchievement(string name, out bool achieved)
        {
            lock (mLock) achieved = mValues.ContainsKey("achievement " + name);
            return true;
        }

        /// <summary>Only answers after RequestGlobalStats, as Steam does.</summary>
        public bool GetGlobalStat(string name, out long value)
        {
            lock (mLock) return mGlobal.TryGetValue(name, out value);
        }

        /// <summary>The values were read from this user's file when Steam started.</summary>
        public bool RequestCurrentStats()
        {
            UserStatsReceived answer = new UserStatsReceived { GameID = mSteam.AppID, Result = Result.OK };
            mSteam.Post(() => Steam.Raise(UserStatsReceived, answer));
            return true;
        }

        public bool StoreStats()
        {
            List<string> lines = new List<string>();
            lock (mLock) foreach (KeyValuePair<string, long> pair in mValues) lines.Add(pair.Key + " " + pair.Value);
            Steam.WriteFile(mFile, lines);
            UserStatsStored answer = new UserStatsStored { GameID = mSteam.AppID, Result = Result.OK };
            mSteam.Post(() => Steam.Raise(UserStatsStored, answer));
            return true;
        }

        /// <summary>Sums each stored stat over every user on this machine; the day count is not kept.</summary>
        public void RequestGlobalStats(int days)
        {
            Dictionary<string, long> global = new Dictionary<string, long>();
            foreach (string file in Directory.GetFiles(Steam.Folder("stats"), "*.txt"))
            {
                foreach (KeyValuePair<string, long> pair in Read(file))
                {
                    if (!pair.Key.StartsWith("stat ")) continue;
                    string name = pair.Key.Substring(5);
                    long sum;
                    global.TryGetValue(name, out sum);
                    global[name] = sum + pair.Value;
                }
            }
            lock (mLock) mGlobal = global;
            GlobalStatsReceived answer = new GlobalStatsReceived { GameID = mSteam.AppID, Result = Result.OK };
            mSteam.Post(() => { if (GlobalStatsReceived != null) GlobalStatsReceived(answer, false); });
        }

        /// <summary>Every name is a board; the handle is its place in this session's list, from 1.</summary>
        public void FindLeaderboard(string name)
        {
            int index;
            lock (mLock)
            {
                index = mLeaderboards.IndexOf(name);
                if (index < 0) { mLeaderboards.Add(name); index = mLeaderboards.Count - 1; }
            }
            LeaderboardFindResult answer = new LeaderboardFindResult { Leaderboard = new LeaderboardHandle((ulong)index + 1) };
            mSteam.Post(() => { if (LeaderboardFindResult != null) LeaderboardFindResult(answer, false); });
        }

        /// <summary>Keeps this user's score on the board with the stats; the details are not kept.</summary>
        public void UploadLeaderboardScore(LeaderboardHandle board, LeaderboardUploadScoreMethod method, int score, int[] details)
        {
            lock (mLock)
            {
                if (board.AsUInt64 == 0 || (int)board.AsUInt64 > mLeaderboards.Count) return;
                string key = "leaderboard " + mLeaderboards[(int)board.AsUInt64 - 1];
                long best;
                if (method == LeaderboardUploadScoreMethod.KeepBest && mValues.TryGetValue(key, out best) && best >= score) return;
                mValues[key] = score;
            }
        }

        bool Set(string key, long value)
        {
            lock (mLock) mValues[key] = value;
            return true;
        }

        static Dictionary<string, long> Read(string file)
        {
            Dictionary<string, long> values = new Dictionary<string, long>();
            if (!File.Exists(file)) return values;
            foreach (string line in File.ReadAllLines(file))
            {
                int space = line.LastIndexOf(' ');
                if (space > 0) values[line.Substring(0, space)] = long.Parse(line.Substring(space + 1));
            }
            return values;
        }
    }
}
