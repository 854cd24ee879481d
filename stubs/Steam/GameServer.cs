// Stands in for the Steam wrapper (ManagedSteam): the game server a copy of the game hosts. It is the
// hosting user's SteamID at 127.0.0.1 and its game port; while logged on (with heartbeats) its details
// are written to "servers/<SteamID>.txt" in the stand-in's folder (see Steam.cs), where the server
// lists and PingServer of every copy on this machine read them. LogOff removes the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
    public class ServicesGameServer
    {
        public bool IsAvailable { get { return GameServer != null; } }
        public IGameServer GameServer { get; private set; }

        /// <summary>Needs the signed-in Steam; the IP, Steam and query ports are not used on 127.0.0.1.</summary>
        public static ServicesGameServer Initialize(uint ip, ushort steamPort, ushort gamePort, ushort queryPort, ServerMode mode, string version)
        {
            ServicesGameServer services = new ServicesGameServer();
            if (Steam.Instance != null) services.GameServer = new IGameServer(Steam.Instance, gamePort, mode, version);
            return services;
        }

        public void Shutdown()
        {
            if (GameServer != null) GameServer.LogOff();
            GameServer = null;
        }
    }

    public class IGameServer
    {
        public event Action<GSPolicyResponse> GSPolicyResponse;
        public event Action<ValidateAuthTicketResponse> ValidateAuthTicketResponse;

        readonly Steam mSteam;
        readonly string mFile;
        readonly ServerMode mMode;
        readonly Dictionary<string, string> mDetails = new Dictionary<string, string>();
        readonly HashSet<SteamID> mPlayers = new HashSet<SteamID>();
        bool mbLoggedOn;
        bool mbHeartbeats = true;

        internal IGameServer(Steam steam, ushort gamePort, ServerMode mode, string version)
        {
            mSteam = steam;
            mMode = mode;
            mFile = Path.Combine(Steam.Folder("servers"), steam.User.GetSteamID() + ".txt");
            mDetails["steamid"] = steam.User.GetSteamID().ToString();
            mDetails["appid"] = steam.AppID.ToString();
            mDetails["port"] = gamePort.ToString();
            mDetails["version"] = version.Replace(".", "");
            mDetails["secure"] = Secure().ToString();
            mDetails["players"] = "0";
        }

        public uint GetPublicIP() { return 0x7F000001; }
        public void SetGameDescription(string description) { Set("description", description); }
        public void SetProduct(string product) { Set("product", product); }
        public void SetDedicatedServer(bool dedicated) { Set("dedicated", dedicated.ToString()); }
        public void SetServerName(string name) { Set("name", name); }
        public void SetModDir(string dir) { Set("gamedir", dir); }
        public void SetMapName(string map) { Set("map", map); }
        public void SetPasswordProtected(bool password) { Set("password", password.ToString()); }
        public void SetKeyValue(string key, string value) { Set("rule " + key, value); }
        public void SetMaxPlayerCount(int count) { Set("maxplayers", count.ToString()); }

        public void LogOnAnonymous()
        {
            mbLoggedOn = true;
            Publish();
            GSPolicyResponse policy = new GSPolicyResponse { Secure = Secure() };
            mSteam.Post(() => Steam.Raise(GSPolicyResponse, policy));
        }

        public void LogOff()
        {
            mbLoggedOn = false;
            Publish();
        }

        public void EnableHeartbeats(bool active)
        {
            mbHeartbeats = active;
            Publish();
        }

        public bool LoggedOn() { return mbLoggedOn; }
        /// <summary>
        /// This is true whenever the mode asks for AuthenticationAndSecure, even before logon,
        /// while Steam reports secure only once its servers grant it.
        /// </summary>
        public bool Secure() { return mMode == ServerMode.AuthenticationAndSecure; }
        public SteamID GetSteamID() { return mbLoggedOn ? mSteam.User.GetSteamID() : SteamID.Invalid; }

        /// <summary>
        /// A ticket must be one from IUser.GetAuthSessionTicket naming this user; it is valid while the
        /// user's copy still holds it. The answer comes as ValidateAuthTicketResponse; valid users count as players.
        /// </summary>
        public BeginAuthSessionResult BeginAuthSession(IntPtr ticket, int length, SteamID user)
        {
            if (length != 16) return BeginAuthSessionResult.InvalidTicket;
            byte[] bytes = new byte[16];
            Marshal.Copy(ticket, bytes, 0, 16);
            if (BitConverter.ToUInt64(bytes, 0) != user.AsUInt64) return BeginAuthSessionResult.InvalidTicket;
            ValidateAuthTicketResponse answer = new ValidateAuthTicketResponse { SteamID = user, AuthSessionResponseResponse = AuthSessionResponse.AuthTicketCanceled };
            if (File.Exists(IUser.TicketFile(bytes)))
            {
                answer.AuthSessionResponseResponse = AuthSessionResponse.ValidOK;
                mPlayers.Add(user);
                Set("players", mPlayers.Count.ToString());
            }
            mSteam.Post(() => Steam.Raise(ValidateAuthTicketResponse, answer));
            return BeginAuthSessionResult.OK;
        }

        void Set(string key, string value)
        {
            mDetails[key] = value;
            Publish();
        }

        void Publish()
        {
            if (!mbLoggedOn || !mbHeartbeats)
            {
                File.Delete(mFile);
                return;
            }
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in mDetails) lines.Add(pair.Key + "=" + pair.Value);
            Steam.WriteFile(mFile, lines);
        }

        /// <summary>Every server registered on this machine.</summary>
        internal static List<GameServerItem> List()
        {
            List<GameServerItem> servers = new List<GameServerItem>();
            foreach (string file in Directory.GetFiles(Steam.Folder("servers"), "*.txt"))
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0) d[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
                string value;
                GameServerItem item = new GameServerItem();
                item.SteamID = new SteamID(ulong.Parse(d["steamid"]));
                item.AppID = new AppID(uint.Parse(d["appid"]));
                // On 127.0.0.1; the ping stays 0 ms.
                item.ServerNetworkAddress.IP = 0x7F000001;
                item.ServerNetworkAddress.ConnectionPort = ushort.Parse(d["port"]);
                item.Players = int.Parse(d["players"]);
                item.MaxPlayers = d.TryGetValue("maxplayers", out value) ? int.Parse(value) : 0;
                item.ServerVersion = int.Parse(d["version"]);
                item.Secure = bool.Parse(d["secure"]);
                item.Password = d.TryGetValue("password", out value) && bool.Parse(value);
                d.TryGetValue("map", out item.Map);
                d.TryGetValue("description", out item.GameDescription);
                d.TryGetValue("name", out item.ServerName);
                d.TryGetValue("gamedir", out item.GameDir);
                servers.Add(item);
            }
            return servers;
        }
    }
}
