// Stands in for the Steam wrapper (ManagedSteam): the Steam object with the signed-in user, friends
// (rich presence, avatar), utils (avatar images) and cloud (workshop publish). One local user per process: the SteamID comes from the
// environment variable STEAM_USER_ID (default 76561197960265729) and the name from STEAM_USER_NAME
// (default: the system user name), so two copies of the game started with different ids are two users.
// Everything the stand-in keeps lives in one folder that the copies on this machine share:
// STEAM_STANDIN_DIR, else "SteamStandIn" in the system temp folder.
// Callbacks are queued and raised on the thread that calls Update (the game's front end, each frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
    public class Steam
    {
        public static Steam Instance { get; private set; }

        public event Action<Exception> ExceptionThrown;
        public AppID AppID { get; private set; }
        public IUser User { get; private set; }
        public IFriends Friends { get; private set; }
        public IUtils Utils { get; private set; }
        public INetworking Networking { get; private set; }
        public IStats Stats { get; private set; }
        public ICloud Cloud { get; private set; }
        public IMatchmakingServers MatchmakingServers { get; private set; }

        readonly List<Action> mCallbacks = new List<Action>();

        /// <summary>Signs the local user in for the given game and opens its P2P socket.</summary>
        public static Steam Initialize(AppID appID)
        {
            string id = Environment.GetEnvironmentVariable("STEAM_USER_ID");
            string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            SteamID user = new SteamID(string.IsNullOrEmpty(id) ? 76561197960265729UL : ulong.Parse(id));
            Steam steam = new Steam();
            steam.AppID = appID;
            steam.User = new IUser(steam, user);
            steam.Utils = new IUtils();
            steam.Friends = new IFriends(steam.Utils, string.IsNullOrEmpty(name) ? Environment.UserName : name);
            steam.Stats = new IStats(steam, user);
            steam.Cloud = new ICloud();
            steam.MatchmakingServers = new IMatchmakingServers(steam);
            steam.Networking = new INetworking(steam, user);
            Instance = steam;
            return steam;
        }

        /// <summary>Raises the queued callbacks; an exception in a handler goes to ExceptionThrown.</summary>
        public void Update()
        {
            Action[] callbacks;
            lock (mCallbacks) { callbacks = mCallbacks.ToArray(); mCallbacks.Clear(); }
            foreach (Action callback in callbacks)
            {
                try { callback(); }
                catch (Exception e)
                {
                    if (ExceptionThrown == null) throw;
                    ExceptionThrown(e);
                }
            }
        }

        public void Shutdown()
        {
            Networking.Close();
            User.CancelAllTickets();
            if (Instance == this) Instance = null;
        }

        internal void Post(Action callback) { lock (mCallbacks) mCallbacks.Add(callback); }

        internal static void Raise<T>(Action<T> handler, T value) { if (handler != null) handler(value); }

        /// <summary>Writes beside, then renames, so another copy never reads a half-written file.</summary>
        internal static void WriteFile(string path, IEnumerable<string> lines)
        {
            File.WriteAllLines(path + ".tmp", lines);
            File.Move(path + ".tmp", path, true);
        }

        internal static string Folder(string sub)
        {
            string root = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "SteamStandIn");
            return Directory.CreateDirectory(Path.Combine(root, sub)).FullName;
        }
    }

    /// <summary>
    /// The signed-in user. An auth ticket is 16 bytes, the user's SteamID and a random number, and is
    /// live while its file is in the shared "tickets" folder; CancelAuthTicket deletes the file.
    /// </summary>
    public class IUser
    {
        public event Action<SteamServersConnected> SteamServersConnected;
#pragma warning disable CS0067 // Never raised here: the local sign-in neither fails nor drops.
        public event Action<SteamServerConnectFailure> SteamServerConnectFailure;
        public event Action<SteamServersDisconnected> SteamServersDisconnected;
#pragma warning restore CS0067

        readonly SteamID mSteamID;
        readonly Dictionary<uint, string> mTickets = new Dictionary<uint, string>();
        uint mnLastTicket;
        SteamID mAdvertisedServer;
        uint mnAdvertisedIP;
        ushort mnAdvertisedPort;

        /// <summary>The local user is signed in at once; SteamServersConnected says so on the first pump.</summary>
        internal IUser(Steam steam, SteamID steamID)
        {
            mSteamID = steamID;
            steam.Post(() => Steam.Raise(SteamServersConnected, new SteamServersConnected()));
        }

        public bool IsLoggedOn() { return true; }
        public SteamID GetSteamID() { return mSteamID; }

        public AuthTicketHandle GetAuthSessionTicket(IntPtr ticket, int maxLength, out uint length)
        {
            length = 0;
            if (maxLength < 16) return new AuthTicketHandle(0);
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(mSteamID.AsUInt64).CopyTo(bytes, 0);
            BitConverter.GetBytes((ulong)Random.Shared.NextInt64()).CopyTo(bytes, 8);
            string file = TicketFile(bytes);
            File.WriteAllText(file, string.Empty);
            Marshal.Copy(bytes, 0, ticket, 16);
            length = 16;
            lock (mTickets) { mTickets[++mnLastTicket] = file; return new AuthTicketHandle(mnLastTicket); }
        }

        public void CancelAuthTicket(uint handle)
        {
            lock (mTickets)
            {
                string file;
                if (mTickets.TryGetValue(handle, out file)) File.Delete(file);
                mTickets.Remove(handle);
            }
        }

        /// <summary>Tells friends which server this user plays on; kept, as there are no friends here.</summary>
        public void AdvertiseGame(SteamID server, uint ip, ushort port)
        {
            mAdvertisedServer = server;
            mnAdvertisedIP = ip;
            mnAdvertisedPort = port;
        }

        internal void CancelAllTickets()
        {
            uint[] handles;
            lock (mTickets) { handles = new uint[mTickets.Count]; mTickets.Keys.CopyTo(handles, 0); }
            foreach (uint handle in handles) CancelAuthTicket(handle);
        }

        internal static string TicketFile(byte[] ticket)
        {
            return Path.Combine(Steam.Folder("tickets"), BitConverter.ToUInt64(ticket, 0) + "-" + BitConverter.ToUInt64(ticket, 8));
        }
    }

    public class IFriends
    {
#pragma warning disable CS0067 // Never raised here: no friend sends invites.
        public event Action<GameRichPresenceJoinRequested> GameRichPresenceJoinRequested;
#pragma warning restore CS0067

        readonly IUtils mUtils;
        readonly string mPersonaName;
        readonly Dictionary<string, string> mRichPresence = new Dictionary<string, string>();

        internal IFriends(IUtils utils, string personaName) { mUtils = utils; mPersonaName = personaName; }

        public string GetPersonaName() { return mPersonaName; }

        /// <summary>
        /// A user's picture is the file "avatars/&lt;SteamID&gt;.rgba" in the stand-in's folder: a square image,
        /// 4 bytes (RGBA) a pixel, top row first, as Steam gives it. The image handle, or 0 when there is none.
        /// </summary>
        public int GetMediumFriendAvatar(SteamID user)
        {
            string file = Path.Combine(Steam.Folder("avatars"), user + ".rgba");
            return File.Exists(file) ? mUtils.Add(File.ReadAllBytes(file)) : 0;
        }

        public bool SetRichPresence(string key, string value)
        {
            lock (mRichPresence) mRichPresence[key] = value;
            return true;
        }
    }

    /// <summary>The images handed out by handle (from 1).</summary>
    public class IUtils
    {
        readonly List<byte[]> mImages = new List<byte[]>();

        public bool GetImageSize(int image, out uint width, out uint height)
        {
            byte[] rgba = Image(image);
            width = height = rgba == null ? 0 : (uint)Math.Sqrt(rgba.Length / 4);
            return rgba != null;
        }

        public bool GetImageRGBA(int image, byte[] destination, int size)
        {
            byte[] rgba = Image(image);
            if (rgba == null || size < rgba.Length) return false;
            Array.Copy(rgba, destination, rgba.Length);
            return true;
        }

        internal int Add(byte[] rgba) { lock (mImages) { mImages.Add(rgba); return mImages.Count; } }

        byte[] Image(int image) { lock (mImages) return image > 0 && image <= mImages.Count ? mImages[image - 1] : null; }
    }

    public class ICloud
    {
        /// <summary>Publishing copies the file into the "workshop" folder, with its title, description and tags beside it.</summary>
        public void PublishWorkshopFile(string file, string previewFile, AppID appID, string title, string description,
            RemoteStoragePublishedFileVisibility visibility, List<string> tags, WorkshopFileType type)
        {
            string folder = Steam.Folder("workshop");
            string target = Path.Combine(folder, Directory.GetFiles(folder).Length / 2 + 1 + "-" + Path.GetFileName(file));
            File.Copy(file, target);
            File.WriteAllLines(target + ".txt", new string[] { title, description, "app " + appID + ", " + visibility + ", " + type, string.Join(",", tags) });
        }
    }
}
