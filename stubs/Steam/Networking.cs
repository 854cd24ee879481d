// Stands in for the Steam wrapper (ManagedSteam): P2P messaging between the copies of the game on this
// machine, over UDP on 127.0.0.1. Each process binds one socket and writes its port to "p2p/<SteamID>"
// in the stand-in's folder (see Steam.cs), where senders look it up. A datagram is one whole packet:
// kind (0 unreliable, 1 reliable, 2 ack), sender SteamID, session, sequence, channel, data. Reliable
// packets are numbered per peer, acknowledged, sent again every 200 ms until acknowledged (up to 10 s,
// then the session fails) and handed out in order. Packets from a user whose session was not accepted
// wait, and raise P2PSessionRequest once; sending to a user accepts the session with that user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
    public class INetworking
    {
        public event Action<P2PSessionRequest> P2PSessionRequest;
        public event Action<P2PSessionConnectFail> P2PSessionConnectFail;

        const int HEADER = 21;
        const int MAX_PACKET = 65507 - HEADER;
        const int RESEND_MS = 200;
        const int MAX_TRIES = 50;

        class Packet
        {
            public ulong mnFrom;
            public int mnChannel;
            public byte[] maData;
            public byte[] maWire;
            public DateTime mSent;
            public int mnTries;
        }

        class Peer
        {
            public IPEndPoint mEndPoint;
            public bool mbAccepted;
            public bool mbRequested;
            public int mnSession = Random.Shared.Next(1, int.MaxValue);
            public int mnNextSend;
            public int mnRecvSession;
            public int mnNextRecv;
            public readonly Dictionary<int, Packet> mEarly = new Dictionary<int, Packet>();
            public readonly Dictionary<int, Packet> mUnacked = new Dictionary<int, Packet>();
        }

        readonly Steam mSteam;
        readonly SteamID mSteamID;
        readonly string mPortFile;
        readonly Socket mSocket;
        readonly Thread mThread;
        readonly object mLock = new object();
        readonly Dictionary<ulong, Peer> mPeers = new Dictionary<ulong, Peer>();
        readonly List<Packet> mInbox = new List<Packet>();
        bool mbClosed;

        internal INetworking(Steam steam, SteamID user)
        {
            mSteam = steam;
            mSteamID = user;
            mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            mSocket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            mSocket.ReceiveTimeout = RESEND_MS / 2;
            mPortFile = Path.Combine(Steam.Folder("p2p"), user.ToString());
            Steam.WriteFile(mPortFile, new string[] { ((IPEndPoint)mSocket.LocalEndPoint).Port.ToString() });
            mThread = new Thread(Receive) { IsBackground = true, Name = "Steam P2P" };
            mThread.Start();
        }

        /// <summary>False when the data is larger than one datagram or the user runs no copy here (the session then fails).</summary>
        public bool SendP2PPacket(SteamID to, byte[] data, P2PSend send, int channel)
        {
            // MAX_PACKET is 65486 bytes for both kinds of send. In Steam, unreliable packets are
            // limited to 1200 bytes and reliable ones to 1 MB.
            if (data.Length > MAX_PACKET) return false;
            lock (mLock)
            {
                Peer peer = FindPeer(to.AsUInt64);
                if (peer == null)
                {
                    FailSession(to.AsUInt64);
                    return false;
                }
                peer.mbAccepted = true;
                Packet packet = new Packet { maData = data, mSent = DateTime.UtcNow };
                if (send == P2PSend.Reliable)
                {
                    int seq = peer.mnNextSend++;
                    packet.maWire = Wire(1, peer.mnSession, seq, channel, data);
                    peer.mUnacked[seq] = packet;
                }
                else
                {
                    packet.maWire = Wire(0, peer.mnSession, 0, channel, data);
                }
                mSocket.SendTo(packet.maWire, peer.mEndPoint);
            }
            return true;
        }

        public bool IsP2PPacketAvailable(out uint size, int channel)
        {
            lock (mLock)
            {
                Packet packet = NextPacket(channel);
                size = packet == null ? 0 : (uint)packet.maData.Length;
                return packet != null;
            }
        }

        public bool ReadP2PPacket(byte[] buffer, out uint size, out SteamID from, int channel)
        {
            lock (mLock)
            {
                Packet packet = NextPacket(channel);
                size = 0;
                from = SteamID.Invalid;
                if (packet == null || packet.maData.Length > buffer.Length) return false;
                mInbox.Remove(packet);
                Array.Copy(packet.maData, buffer, packet.maData.Length);
                size = (uint)packet.maData.Length;
                from = new SteamID(packet.mnFrom);
                return true;
            }
        }

        public bool AcceptP2PSessionWithUser(SteamID user)
        {
            lock (mLock)
            {
                Peer peer = FindPeer(user.AsUInt64);
                if (peer != null) peer.mbAccepted = true;
                return peer != null;
            }
        }

        /// <summary>Forgets the session and drops the packets from that user not yet read.</summary>
        public bool CloseP2PSessionWithUser(SteamID user)
        {
            lock (mLock)
            {
                mInbox.RemoveAll(p => p.mnFrom == user.AsUInt64);
                return mPeers.Remove(user.AsUInt64);
            }
        }

        public NetworkingGetP2PSessionStateResult GetP2PSessionState(SteamID user)
        {
            NetworkingGetP2PSessionStateResult result = new NetworkingGetP2PSessionStateResult();
            lock (mLock)
            {
                Peer peer;
                if (mPeers.TryGetValue(user.AsUInt64, out peer))
                {
                    result.P2PSessionState.RemoteIP = 0x7F000001;
                    result.P2PSessionState.RemotePort = (ushort)peer.mEndPoint.Port;
                }
            }
            return result;
        }

        internal void Close()
        {
            lock (mLock)
            {
                mbClosed = true;
                mSocket.Close();
            }
            mThread.Join();
            File.Delete(mPortFile);
        }

        Peer FindPeer(ulong user)
        {
            Peer peer;
            if (mPeers.TryGetValue(user, out peer)) return peer;
            string file = Path.Combine(Steam.Folder("p2p"), user.ToString());
            if (!File.Exists(file)) return null;
            peer = new Peer { mEndPoint = new IPEndPoint(IPAddress.Loopback, int.Parse(File.ReadAllText(file))) };
            mPeers[user] = peer;
            return peer;
        }

        Packet NextPacket(int channel)
        {
            foreach (Packet packet in mInbox)
            {
                Peer peer;
                if (packet.mnChannel == channel && mPeers.TryGetValue(packet.mnFrom, out peer) && peer.mbAccepted) return packet;
            }
            return null;
        }

        void FailSession(ulong user)
        {
            P2PSessionConnectFail fail = new P2PSessionConnectFail { SteamIDRemote = new SteamID(user) };
            mSteam.Post(() => Steam.Raise(P2PSessionConnectFail, fail));
        }

        byte[] Wire(byte kind, int session, int seq, int channel, byte[] data)
        {
            byte[] wire = new byte[HEADER + data.Length];
            wire[0] = kind;
            BitConverter.GetBytes(mSteamID.AsUInt64).CopyTo(wire, 1);
            BitConverter.GetBytes(session).CopyTo(wire, 9);
            BitConverter.GetBytes(seq).CopyTo(wire, 13);
            BitConverter.GetBytes(channel).CopyTo(wire, 17);
            data.CopyTo(wire, HEADER);
            return wire;
        }

        void Receive()
        {
            byte[] buffer = new byte[65536];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length = 0;
                try { length = mSocket.ReceiveFrom(buffer, ref from); }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                lock (mLock)
                {
                    if (mbClosed) return;
                    if (length >= HEADER) Take(buffer, length, (IPEndPoint)from);
                    Resend();
                }
            }
        }

        void Take(byte[] wire, int length, IPEndPoint from)
        {
            ulong user = BitConverter.ToUInt64(wire, 1);
            int session = BitConverter.ToInt32(wire, 9);
            int seq = BitConverter.ToInt32(wire, 13);
            Peer peer;
            if (wire[0] == 2)
            {
                if (mPeers.TryGetValue(user, out peer)) peer.mUnacked.Remove(seq);
                return;
            }
            if (!mPeers.TryGetValue(user, out peer)) mPeers[user] = peer = new Peer();
            peer.mEndPoint = from;
            Packet packet = new Packet { mnFrom = user, mnChannel = BitConverter.ToInt32(wire, 17), maData = new byte[length - HEADER] };
            Array.Copy(wire, HEADER, packet.maData, 0, packet.maData.Length);
            if (wire[0] == 0)
            {
                Deliver(peer, packet);
                return;
            }
            mSocket.SendTo(Wire(2, 0, seq, 0, new byte[0]), from);
            // A new session (the sender restarted, or this side closed it) starts at the first packet seen.
            if (session != peer.mnRecvSession)
            {
                peer.mnRecvSession = session;
                peer.mnNextRecv = seq;
                peer.mEarly.Clear();
            }
            if (seq - peer.mnNextRecv < 0) return;
            peer.mEarly[seq] = packet;
            while (peer.mEarly.TryGetValue(peer.mnNextRecv, out packet))
            {
                peer.mEarly.Remove(peer.mnNextRecv++);
                Deliver(peer, packet);
            }
        }

        void Deliver(Peer peer, Packet packet)
        {
            mInbox.Add(packet);
            if (peer.mbAccepted || peer.mbRequested) return;
            peer.mbRequested = true;
            P2PSessionRequest request = new P2PSessionRequest { SteamIDRemote = new SteamID(packet.mnFrom) };
            mSteam.Post(() => Steam.Raise(P2PSessionRequest, request));
        }

        void Resend()
        {
            DateTime now = DateTime.UtcNow;
            foreach (KeyValuePair<ulong, Peer> pair in new List<KeyValuePair<ulong, Peer>>(mPeers))
            {
                foreach (Packet packet in pair.Value.mUnacked.Values)
                {
                    if ((now - packet.mSent).TotalMilliseconds < RESEND_MS) continue;
                    if (++packet.mnTries > MAX_TRIES)
                    {
                        CloseP2PSessionWithUser(new SteamID(pair.Key));
                        FailSession(pair.Key);
                        break;
                    }
                    packet.mSent = now;
                    mSocket.SendTo(packet.maWire, pair.Value.mEndPoint);
                }
            }
        }
    }
}
