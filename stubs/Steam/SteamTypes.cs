// Stands in for the Steam wrapper (ManagedSteam): the value types and enums of ManagedSteam.SteamTypes
// that the game names.
namespace ManagedSteam.SteamTypes
{
    public struct SteamID
    {
        readonly ulong mValue;
        public SteamID(ulong value) { mValue = value; }
        public ulong AsUInt64 { get { return mValue; } }
        public static readonly SteamID Invalid = default(SteamID);
        public static bool operator ==(SteamID a, SteamID b) { return a.mValue == b.mValue; }
        public static bool operator !=(SteamID a, SteamID b) { return a.mValue != b.mValue; }
        public override bool Equals(object o) { return o is SteamID && ((SteamID)o).mValue == mValue; }
        public override int GetHashCode() { return mValue.GetHashCode(); }
        public override string ToString() { return mValue.ToString(); }
    }

    public struct AppID
    {
        readonly uint mValue;
        public AppID(uint value) { mValue = value; }
        public uint AsUInt32 { get { return mValue; } }
        public static bool operator ==(AppID a, AppID b) { return a.mValue == b.mValue; }
        public static bool operator !=(AppID a, AppID b) { return a.mValue != b.mValue; }
        public override bool Equals(object o) { return o is AppID && ((AppID)o).mValue == mValue; }
        public override int GetHashCode() { return (int)mValue; }
        public override string ToString() { return mValue.ToString(); }
    }

    public struct AuthTicketHandle
    {
        readonly uint mValue;
        public AuthTicketHandle(uint value) { mValue = value; }
        public uint AsUInt32 { get { return mValue; } }
    }

    public struct LeaderboardHandle
    {
        readonly ulong mValue;
        public LeaderboardHandle(ulong value) { mValue = value; }
        public ulong AsUInt64 { get { return mValue; } }
    }

    public struct ServerListRequestHandle
    {
        readonly uint mValue;
        public ServerListRequestHandle(uint value) { mValue = value; }
        public static readonly ServerListRequestHandle Invalid = default(ServerListRequestHandle);
        public static bool operator ==(ServerListRequestHandle a, ServerListRequestHandle b) { return a.mValue == b.mValue; }
        public static bool operator !=(ServerListRequestHandle a, ServerListRequestHandle b) { return a.mValue != b.mValue; }
        public override bool Equals(object o) { return o is ServerListRequestHandle && ((ServerListRequestHandle)o).mValue == mValue; }
        public override int GetHashCode() { return (int)mValue; }
    }

    /// <summary>Named by the game as a field type only; P2P here needs no listen socket.</summary>
    public struct NetListenSocketHandle { }

    public struct MatchMakingKeyValuePair
    {
        public string Key;
        public string Value;
    }

    public struct ServerNetAdr
    {
        public uint IP;
        public ushort ConnectionPort;
    }

    /// <summary>One listed game server, as the server list and PingServer hand it out.</summary>
    public class GameServerItem
    {
        public SteamID SteamID;
        public AppID AppID;
        public ServerNetAdr ServerNetworkAddress;
        public int Ping;
        public int Players;
        public int MaxPlayers;
        public int ServerVersion;
        public string Map;
        public string GameDescription;
        public string ServerName;
        public string GameDir;
        public bool Password;
        public bool Secure;
    }

    public struct P2PSessionState
    {
        public uint RemoteIP;
        public ushort RemotePort;
    }

    public struct NetworkingGetP2PSessionStateResult
    {
        public P2PSessionState P2PSessionState;
    }

    /// <summary>
    /// Steam also has UnreliableNoDelay and ReliableWithBuffering, and there Reliable is 2 rather
    /// than 1. The stub has only these two kinds.
    /// </summary>
    public enum P2PSend { Unreliable, Reliable }
    public enum Result { OK = 1 }
    public enum ServerMode { Authentication = 2, AuthenticationAndSecure = 3 }
    public enum BeginAuthSessionResult { OK, InvalidTicket }
    public enum AuthSessionResponse { ValidOK, AuthTicketCanceled }
    public enum MatchMakingServerResponse { ServerResponded, NoServersListedOnMasterServer = 2 }
    public enum LeaderboardUploadScoreMethod { KeepBest = 1, ForceUpdate = 2 }
    public enum RemoteStoragePublishedFileVisibility { Public }
    public enum WorkshopFileType { Community }
}
