// Stands in for the Steam wrapper (ManagedSteam): the server lists and server pings, answered from the
// game servers registered on this machine (see GameServer.cs). Every copy here counts as internet, LAN,
// friend, favourite and history server alike; the answers come through the response objects when the
// callbacks are pumped.
using System.Collections.Generic;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
    public abstract class MatchmakingPingResponse
    {
        protected abstract void ServerResponded(GameServerItem server);
        protected abstract void ServerFailedToRespond();

        internal void Answer(GameServerItem server)
        {
            if (server != null) ServerResponded(server);
            else ServerFailedToRespond();
        }
    }

    public abstract class MatchmakingServerListResponse
    {
        protected abstract void ServerResponded(ServerListRequestHandle request, int server);
        /// <summary>
        /// This stub never calls it, since every listed server counts as answering; in Steam it is
        /// called for each listed server that does not answer the query.
        /// </summary>
        protected abstract void ServerFailedToRespond(ServerListRequestHandle request, int server);
        protected abstract void RefreshComplete(ServerListRequestHandle request, MatchMakingServerResponse response);

        internal void Responded(ServerListRequestHandle request, int server) { ServerResponded(request, server); }
        internal void Completed(ServerListRequestHandle request, MatchMakingServerResponse response) { RefreshComplete(request, response); }
    }

    public class IMatchmakingServers
    {
        readonly Dictionary<ServerListRequestHandle, List<GameServerItem>> mRequests = new Dictionary<ServerListRequestHandle, List<GameServerItem>>();
        readonly Steam mSteam;
        uint mnLastRequest;

        internal IMatchmakingServers(Steam steam) { mSteam = steam; }

        public ServerListRequestHandle RequestInternetServerList(AppID app, MatchMakingKeyValuePair[] filters, MatchmakingServerListResponse response) { return Request(app, filters, response); }
        public ServerListRequestHandle RequestLANServerList(AppID app, MatchmakingServerListResponse response) { return Request(app, null, response); }
        public ServerListRequestHandle RequestFriendsServerList(AppID app, MatchMakingKeyValuePair[] filters, MatchmakingServerListResponse response) { return Request(app, filters, response); }
        public ServerListRequestHandle RequestFavoritesServerList(AppID app, MatchMakingKeyValuePair[] filters, MatchmakingServerListResponse response) { return Request(app, filters, response); }
        public ServerListRequestHandle RequestHistoryServerList(AppID app, MatchMakingKeyValuePair[] filters, MatchmakingServerListResponse response) { return Request(app, filters, response); }

        /// <summary>Drops the request's list; its answers not yet raised are not raised.</summary>
        public void ReleaseRequest(ServerListRequestHandle request)
        {
            lock (mRequests) mRequests.Remove(request);
        }

        public GameServerItem GetServerDetails(ServerListRequestHandle request, int server)
        {
            List<GameServerItem> list;
            lock (mRequests) return mRequests.TryGetValue(request, out list) && server < list.Count ? list[server] : null;
        }

        /// <summary>Answers with the registered server at that address, or that none responded.</summary>
        public void PingServer(uint ip, ushort port, MatchmakingPingResponse response)
        {
            GameServerItem found = null;
            foreach (GameServerItem server in IGameServer.List())
                if (server.ServerNetworkAddress.IP == ip && server.ServerNetworkAddress.ConnectionPort == port) found = server;
            mSteam.Post(() => response.Answer(found));
        }

        /// <summary>Of the filters, "gamedir" is the one kept: it must equal the server's mod dir.</summary>
        ServerListRequestHandle Request(AppID app, MatchMakingKeyValuePair[] filters, MatchmakingServerListResponse response)
        {
            List<GameServerItem> list = IGameServer.List();
            list.RemoveAll(s => s.AppID != app);
            foreach (MatchMakingKeyValuePair filter in filters ?? new MatchMakingKeyValuePair[0])
                if (filter.Key == "gamedir") list.RemoveAll(s => s.GameDir != filter.Value);
            ServerListRequestHandle request;
            lock (mRequests)
            {
                request = new ServerListRequestHandle(++mnLastRequest);
                mRequests[request] = list;
            }
            mSteam.Post(() =>
            {
                for (int i = 0; i < list.Count && Live(request); i++) response.Responded(request, i);
                if (Live(request))
                    response.Completed(request, list.Count > 0 ? MatchMakingServerResponse.ServerResponded : MatchMakingServerResponse.NoServersListedOnMasterServer);
            });
            return request;
        }

        bool Live(ServerListRequestHandle request)
        {
            lock (mRequests) return mRequests.ContainsKey(request);
        }
    }
}
