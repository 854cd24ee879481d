// Stands in for the Steam wrapper (ManagedSteam): the callback structures that its events hand to the
// game, and the wrapper's versioned namespace ManagedSteam.SteamV002, which the game imports and does not use.
using ManagedSteam.SteamTypes;

namespace ManagedSteam.CallbackStructures
{
    public struct SteamServersConnected { }
    public struct SteamServersDisconnected { }
    public struct SteamServerConnectFailure { }

    public struct GameRichPresenceJoinRequested
    {
        public SteamID SteamIDFriend;
        public string Connect;
    }

    public struct P2PSessionRequest { public SteamID SteamIDRemote; }
    public struct P2PSessionConnectFail { public SteamID SteamIDRemote; }
    public struct SocketStatusCallback { public SteamID SteamIDRemote; }

    public struct GSPolicyResponse { public bool Secure; }

    public struct ValidateAuthTicketResponse
    {
        public SteamID SteamID;
        public AuthSessionResponse AuthSessionResponseResponse;
    }

    public struct UserStatsReceived
    {
        public AppID GameID;
        public Result Result;
    }

    public struct UserStatsStored
    {
        public AppID GameID;
        public Result Result;
    }

    public struct GlobalStatsReceived
    {
        public AppID GameID;
        public Result Result;
    }

    public struct LeaderboardFindResult { public LeaderboardHandle Leaderboard; }
}

namespace ManagedSteam.SteamV002
{
    // A namespace is only seen from another assembly through a type in it.
    static class NamespaceMarker { }
}
