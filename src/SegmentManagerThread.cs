/*
 * Runs a background worker that keeps world frustrums filled with segment objects, applies segment
 * add and drop requests from machine frustrums, and owns a table of open zip archives keyed by
 * archive coordinates. Each worker pass tries frustrum shifting and population, then archive
 * closing, then queued requests, and blocks on an auto-reset event when none of them had work.
 * KickThread and the request methods set that event, so Start must run before any of them. The
 * archive table is read and changed under mLock by the worker and by the public archive methods.
 * CleanUp stops the worker, disposes every archive and leaves the table null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class SegmentManagerThread
{
    /// <summary>
    /// Scratch list reused by ManageArchives for each z dictionary: it gathers the keys to remove,
    /// because removing from a Dictionary while enumerating it would throw.
    /// </summary>
    List<long> unusedArchives = new List<long>();
    /// <summary>
    /// Set by the constructor; while it is non-null, constructing another instance throws.
    /// </summary>
    public static SegmentManagerThread instance;
    /// <summary>
    /// Reset to zero at the start of every worker pass.
    /// </summary>
    public static float WatchDogTimer = 0;

    /// <summary>
    /// Guards the archives table: ManageArchives, AddArchive, both GetArchive overloads, FlushCache
    /// and SearchForCacheArchive hold it for their whole lookup, and CleanUp holds it for each y
    /// entry.
    /// </summary>
    public object mLock;
    public Thread mThread;
    /// <summary>
    /// Auto-reset, so a Set while the worker is busy stays pending and the next WaitOne returns at
    /// once; a kick made mid-pass is not lost.
    /// </summary>
    AutoResetEvent ewh;
    /// <summary>
    /// Checked once per worker pass, so a quit takes effect only after the current pass ends.
    /// </summary>
    bool mbQuit;
    //Dictionary x -> Dictionary y -> Dictionary Z -> Archive
    Dictionary<long,Dictionary<long,Dictionary<long,ZipArchive>>> archives;
    /// <summary>
    /// Filled from any thread by the request methods and drained in FIFO order by the worker.
    /// </summary>
    ConcurrentQueue<SegmentCreationRequest> mCreationRequestQueue;

    public SegmentManagerThread()
    {
        mLock = new object();
        archives = new Dictionary<long,Dictionary<long,Dictionary<long,ZipArchive>>>();
        mCreationRequestQueue = new ConcurrentQueue<SegmentCreationRequest>();

        // The fields are built before this check, so a failed second construction still allocates
        // them before throwing.
        if (instance != null)
        {
            throw new Exception("attempting to create more than one singleton object!");
        }

        instance = this;
    }

    /// <summary>
    /// Throws if a thread is still recorded; CleanUp clears mThread, so Start and CleanUp must
    /// alternate.
    /// </summary>
    public void Start()
    {
        if (mThread != null)
        {
            throw new Exception("SegmentManager Thread not closed before restart");
        }

        // A fresh unsignalled event on each start, so kicks made before Start are not replayed.
        ewh = new AutoResetEvent(false);
        mbQuit = false;
        mThread = new Thread(InternalUpdate);
        mThread.Start();
    }

    //kill thread before joining main thread
    public void CleanUp()
    {
        // Set before the wake-up below so the loop sees it as soon as WaitOne returns.
        mbQuit = true;

        // If Start never ran there is no event and no thread, and the method returns before
        // touching the archives.
        if (ewh == null)
        {
            return;
        }

        if (mThread == null)
        {
            return;
        }

        // Wakes a worker blocked in WaitOne so it can reach the quit check.
        ewh.Set();

        try
        {
            // The thread gets ten seconds to finish its current pass before it is left to end with
            // the process.
            if (!mThread.Join(10000))
            {
                // Marking the thread as background keeps it from holding the process open after
                // the timeout.
                mThread.IsBackground = true;
                Debug.Log("Failed to close segment manager thread, aborting");
            }
        }
        catch (ThreadStateException e)
        {
            //happens if thread quits before we call close
        }

        // Cleared even after a timed-out join, which lets Start create a new thread.
        mThread = null;

        // Disposes every archive and empties each dictionary level; the table is null afterwards,
        // so the archive methods cannot be used after this.
        foreach (var v in archives)
        {
            foreach (var u in v.Value)
            {
                lock (mLock)
                {
                    foreach (var t in u.Value)
                    {
                        t.Value.Dispose();
                    }
                    u.Value.Clear();
                }
            }
            v.Value.Clear();
        }

        archives.Clear();
        archives = null;
    }

    public void KickThread()
    {
        ewh.Set();
    }

    /// <summary>
    /// Worker entry point: it repeats passes until mbQuit is set, and sleeps only when a pass found
    /// nothing to do.
    /// </summary>
    void InternalUpdate()
    {
        try
        {
            Debug.Log("SegmentManager Thread started");

            while (mbQuit == false)
            {
                WatchDogTimer = 0;
                // The || short-circuits, so when ManageFrustrums reports work, archives and
                // requests are skipped in that pass; the loop then runs again at once and reaches
                // them only after the earlier stages go idle.
                bool bBusy = ManageFrustrums() || ManageArchives() || ManageRequests();

                if (!bBusy)
                {
                    Debug.Log("SegmentManager Thread sleeping");
                    // Blocks until KickThread, a request method or CleanUp sets the event.
                    ewh.WaitOne();
                }
            }

            Debug.Log("SegmentManager Thread terminated");
        }
        catch (ThreadAbortException e)
        {
            Debug.Log("SegmentManager Thread killed with FIRE.");
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in SegmentManager Thread");
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Busy when any active frustrum shifted or had segments added; inactive frustrums are skipped
    /// entirely.
    /// </summary>
    bool ManageFrustrums()
    {
        bool bBusy = false;
        for (int i = 0; i < WorldScript.instance.maFrustrums.Count; i++)
        {
            WorldFrustrum f = WorldScript.instance.maFrustrums[i];

            if (!f.mbActive)
            {
                continue;
            }

            // A shift is applied first, so the Populate call that follows fills the slots the
            // shift left empty.
            if (f.mbDoShift)
            {
                f.Shift();
                bBusy = true;
            }

            if (Populate(f))
            {
                bBusy = true;
            }
        }

        return bBusy;
    }

    //Entity Stuff
    public void RequestSegmentForMachineFrustrum(MachineFrustrum frustrum, long x, long y, long z)
    {
        // Queued rather than applied here; the worker creates or finds the segment later on its
        // own thread.
        SegmentCreationRequest request = new SegmentCreationRequest();
        request.frustrum = frustrum;
        request.x = x;
        request.y = y;
        request.z = z;

        mCreationRequestQueue.Enqueue(request);
        KickThread();
    }

    /// <summary>
    /// Goes through the same queue as the requests, so a drop is handled after the request that
    /// added the segment.
    /// </summary>
    public void RequestSegmentDropForMachineFrustrum(MachineFrustrum frustrum, Segment segment)
    {
        SegmentCreationRequest request = new SegmentCreationRequest();
        request.frustrum = frustrum;
        // The drop is keyed by the segment's base coordinates, and the worker looks the segment up
        // again from the frustrum when it processes the drop.
        request.x = segment.baseX;
        request.y = segment.baseY;
        request.z = segment.baseZ;
        request.drop = true;

        mCreationRequestQueue.Enqueue(request);
        KickThread();
    }

    /// <summary>
    /// Drains the whole queue in one call and reports busy if at least one request was handled;
    /// TryDequeue failing ends the loop even when Count was positive.
    /// </summary>
    bool ManageRequests()
    {
        bool bBusy = false;
        while(mCreationRequestQueue.Count > 0)
        {
            SegmentCreationRequest request;
            if (!mCreationRequestQueue.TryDequeue(out request))
            {
                break;
            }

            if (request.drop)
            {
                // GetSegment is called only when the drop request is dequeued, so it sees the
                // frustrum as earlier requests in the queue left it.
                request.frustrum.RemoveSegment(request.frustrum.GetSegment(request.x, request.y, request.z));
            }
            else
            {
                CreateOrFindSegment(request);
            }
            bBusy = true;
        }

        return bBusy;
    }

    void CreateOrFindSegment(SegmentCreationRequest request)
    {
        // An existing world segment is shared and not loaded or generated again; only a newly
        // created one goes through the archive and disk steps below.
        Segment segment = WorldScript.instance.GetSegment(request.x, request.y, request.z);
        bool bNewSegment = false;

        if (segment == null)
        {
            segment = new Segment(request.x, request.y, request.z);
            bNewSegment = true;
        }

        // Added to the frustrum whether the segment is new or reused.
        request.frustrum.AddSegment(segment);

        if (bNewSegment)
        {
            // The segment is registered with its archive before CheckDiskPresence runs.
            segment.mArchive = GetArchive(segment);
            segment.mArchive.RegisterSegment(segment);
            // Saved data routes the segment to the disk thread and flags the frustrum as needing
            // loading; otherwise it goes to terrain generation and the frustrum is flagged as
            // needing generation.
            if (segment.CheckDiskPresence())
            {
                segment.mbLoadRequested = true;
                request.frustrum.mbRequiresLoading = true;
                WorldScript.instance.mDiskThread.KickDiskThread();
            }
            else
            {
                segment.mbDoPerlin = true;
                request.frustrum.mbRequiresGen = true;
                WorldScript.instance.mTerrainGenThread.KickThread();
            }
        }
    }

    //You know where you can kind of tell how bad a part of code is by how much it's indented?
    //This is well and truly in the armpit
    bool ManageArchives()
    {
        // Closes archives that are unused and not compressing, under mLock, and reports busy when
        // any was closed.
        bool bBusy = false;
        int numClosed = 0;
        lock(mLock)
        {
            foreach (var v in archives)
            {
                foreach (var u in v.Value)
                {
                    unusedArchives.Clear();

                    foreach(var t in u.Value)
                    {
                        ZipArchive archive = t.Value;
                        // An archive still compressing is kept even when unused and is checked
                        // again on a later pass.
                        if(archive.mbUnused && archive.mbCompressing == false)
                        {
                            unusedArchives.Add(t.Key);
                            // Disposed at once but removed from the dictionary only after the
                            // enumeration over it finishes.
                            archive.Dispose();
                            bBusy = true;
                        }
                    }

                    foreach(long key in unusedArchives)
                    {
                        u.Value.Remove(key);
                        numClosed++;
                        // Each removal undoes the increment made when AddArchive or GetArchive
                        // inserted the archive.
                        HUDManager.mnCurrentArchiveCount--;
                    }
                }
            }
        }

        if(numClosed > 0)
            Debug.Log("Segment manager closed " + numClosed + " archives");

        return bBusy;
    }

    /// <summary>
    /// Inserts a ready-made archive at the given archive coordinates, creating the missing
    /// dictionary levels.
    /// </summary>
    public void AddArchive(ZipArchive zip, long x, long y, long z)
    {
        Dictionary<long, Dictionary<long, ZipArchive>> yDict;
        Dictionary<long, ZipArchive> zDict;
        ZipArchive original;

        lock (mLock) {
            if (!archives.TryGetValue(x, out yDict)) {
                yDict = new Dictionary<long, Dictionary<long, ZipArchive>>();
                archives.Add(x, yDict);
            }

            if (!yDict.TryGetValue(y, out zDict)) {
                zDict = new Dictionary<long, ZipArchive>();
                yDict.Add(y, zDict);
            }

            // An empty slot takes the new archive and counts it; if the slot already holds the
            // same object or an unused archive, nothing changes and the given zip is not stored.
            if (!zDict.TryGetValue(z, out original)) {
                zDict.Add(z, zip);
                HUDManager.mnCurrentArchiveCount++;
            } else if (!ReferenceEquals(original, zip) && !original.mbUnused) {
                // A different archive that is still in use is an error; the message only reports
                // whether the two share a path.
                if (zip.mPathname.Equals(original.mPathname))
                {
                    throw new Exception("archive matches temp zip but wasn't found?");
                }

                throw new Exception("temp zip incorrectly setup, doesn't match given coords");
            }
        }
    }

    public ZipArchive GetArchive(Segment segment)
    {
        // An arithmetic shift by 8 floors toward negative infinity: baseX 300 gives 1 and baseX
        // -16 gives -1. Segments are 16 apart, so one archive spans 16 segments per axis.
        long x = segment.baseX >> 8;
        long y = segment.baseY >> 8;
        long z = segment.baseZ >> 8;

        return GetArchive(x, y, z);
    }

    /// <summary>
    /// Find-or-create: a missing archive is built from the archiver's path for these coordinates,
    /// opened, stored and counted before it is returned.
    /// </summary>
    public ZipArchive GetArchive(long x, long y, long z)
    {
        Dictionary<long, Dictionary<long, ZipArchive>> yDict;
        Dictionary<long, ZipArchive> zDict;
        ZipArchive archive;

        lock (mLock) {
            if (!archives.TryGetValue(x, out yDict)) {
                yDict = new Dictionary<long, Dictionary<long, ZipArchive>>();
                archives.Add(x, yDict);
            }

            if (!yDict.TryGetValue(y, out zDict)) {
                zDict = new Dictionary<long, ZipArchive>();
                yDict.Add(y, zDict);
            }

            if (!zDict.TryGetValue(z, out archive)) {
                string archiveName = WorldScript.instance.mDiskThread.mDiskProcessor.mArchiver.GetArchivePath(x, y, z);
                // Only decides whether to log; the archive is constructed and opened whether or
                // not the file exists.
                if(!File.Exists(archiveName))
                {
                    Debug.Log("Creating new archive: " + archiveName);
                }
                archive = new ZipArchive(archiveName);
                archive.OpenZip();
                zDict.Add(z, archive);
                HUDManager.mnCurrentArchiveCount++;

                // An archive that opens with a cache adds one unit to the HUD's pending
                // compression work.
                if(archive.mbHasCache)
                {
                    HUDManager.mnCompressWorkRemaining++;
                }
            }

            return archive;
        }
    }

    //searches and queues a populate job if necessary
    public bool Populate(WorldFrustrum frustrum)
    {
        Stopwatch timer = new Stopwatch();
        timer.Start();

        bool bSegmentAdded = false;
        bool bNeedGenThreadKick = false;
        bool bNeedDiskThreadKick = false;
        int index = 0;

        // The scan covers offsets from -halfBounds to +halfBounds on each axis, around the array
        // centre given by guardOffset.
        int halfBounds = frustrum.mnLoadDim >> 1;
        int guardOffset = halfBounds; //duh because we aren't spiralling yet

        //We are scanning in a level-spiral outwards, concentrically for every axis,
        //but circumnavigating one level at a time, I think.
        //the "i" variable is denoting which distance level is being current circumnavigated.

        //doesn't matter for first-time loading, just want to scan everything if not present.
        for (int i = 0; i <= halfBounds * 3; i++)
        {
            //m is a limiter on scan bounds
            int m = i >= halfBounds ? halfBounds : i;
            // Visits every cell whose offsets satisfy |x|+|y|+|z| = i, so nearer segments are
            // filled first. With loadDim 5 (halfBounds 2), i = 0 gives only the centre, i = 1 the
            // six face neighbours, and i = 6 the eight corners.
            for (int x = -m; x <= m; x++)
            {
                //p is a limiter on one of the inner loops, we can only scan
                //a distance defined by i - x, and if x is this large then... obv not much of i.
                int p = Mathf.Abs(x);
                int j = i - p >= halfBounds ? halfBounds : i - p;
                for (int y = -j; y <= j; y++)
                {
                    // k is the distance still left for z on this level and is never negative; its
                    // positive value is handled here and its mirror further down.
                    int k = (i - p) - Mathf.Abs(y);
                    if (k < -halfBounds || k > halfBounds)
                    {
                        continue;
                    }

                    {
                        int workingX = guardOffset + x;
                        int workingY = guardOffset + y;
                        int workingZ = guardOffset + k;

                        // The array is laid out y-major: with loadDim 5, array cell (1,2,3) is at
                        // index 2*25 + 3*5 + 1 = 66.
                        Segment seg = frustrum.maSegments[(workingY * frustrum.mnLoadDimSquare)
                            + (workingZ * frustrum.mnLoadDim)
                            + workingX];

                        // Only empty slots are filled, so a fully populated frustrum costs one
                        // scan and returns false.
                        if (seg == null)
                        {
                            seg = frustrum.CreateOrFindSegment(workingX, workingY, workingZ);

                            // The segment must sit at 16 times its array position plus the
                            // frustrum's array offset, or population stops with an exception.
                            if (seg.baseX != (workingX * 16) + frustrum.mArrayOffsetX ||
                                seg.baseY != (workingY * 16) + frustrum.mArrayOffsetY ||
                                seg.baseZ != (workingZ * 16) + frustrum.mArrayOffsetZ)
                            {
                                throw new Exception("segment object creation failed");
                            }

                            // Segments whose initial generation already finished are only placed
                            // in the array; the others get an archive if they lack one and are
                            // then sent to either the disk thread or terrain generation.
                            if (seg.mbInitialGenerationComplete == false)
                            { //has an archive already (is empty) or has not been generated
                                if (seg.mArchive == null)
                                { //if no archive, get one
                                    seg.mArchive = GetArchive(seg);
                                    seg.mArchive.RegisterSegment(seg);
                                }

                                if (seg.CheckDiskPresence() == true)
                                {
                                    seg.mbLoadRequested = true;
                                    // Only the first segment needing each thread triggers an
                                    // immediate kick; later ones just set their flag.
                                    if (bNeedDiskThreadKick == false)
                                    {
                                        WorldScript.instance.mDiskThread.KickDiskThread();
                                    }
                                    bNeedDiskThreadKick = true;
                                }
                                else
                                {
                                    seg.mbDoPerlin = true;
                                    if (bNeedGenThreadKick == false)
                                    {
                                        WorldScript.instance.mTerrainGenThread.KickThread();
                                    }
                                    bNeedGenThreadKick = true;
                                }
                            }

                            bSegmentAdded = true;
                            index++;
                            // index counts only segments created in this call; it is logged every
                            // 1000 and shown on the HUD every 128.
                            if (index % 1000 == 0)
                            {
                                Debug.Log("Populating segment: " + index);
                            }
                            if (index % 128 == 0)
                            {
                                HUDManager.StartStringHack = "Populating segment: " + index;
                            }
                        }

                        // Fills the cell mirrored across z (z offset -k), which the k loop never
                        // reaches by itself; skipped at k = 0 so that cell is not visited twice.
                        if (k != 0)
                        {
                            {
                                workingZ = guardOffset - k;
                                seg = frustrum.maSegments[(workingY * frustrum.mnLoadDimSquare)
                                    + (workingZ * frustrum.mnLoadDim)
                                    + workingX];

                                if (seg == null)
                                {
                                    seg = frustrum.CreateOrFindSegment(workingX, workingY, workingZ);

                                    if (seg.baseX != (workingX * 16) + frustrum.mArrayOffsetX ||
                                        seg.baseY != (workingY * 16) + frustrum.mArrayOffsetY ||
                                        seg.baseZ != (workingZ * 16) + frustrum.mArrayOffsetZ)
                                    {
                                        throw new Exception("segment object creation failed");
                                    }

                                    if (seg.mbInitialGenerationComplete == false)
                                    { //has an archive already (is empty) or has not been generated
                                        if (seg.mArchive == null)
                                        { //if no archive, get one
                                            seg.mArchive = GetArchive(seg);
                                            seg.mArchive.RegisterSegment(seg);
                                        }

                                        if (seg.CheckDiskPresence() == true)
                                        {
                                            seg.mbLoadRequested = true;
                                            if (bNeedDiskThreadKick == false)
                                            {
                                                WorldScript.instance.mDiskThread.KickDiskThread();
                                            }
                                            bNeedDiskThreadKick = true;
                                        }
                                        else
                                        {
                                            seg.mbDoPerlin = true;
                                            if (bNeedGenThreadKick == false)
                                            {
                                                WorldScript.instance.mTerrainGenThread.KickThread();
                                            }
                                            bNeedGenThreadKick = true;
                                        }
                                    }

                                    bSegmentAdded = true;
                                    index++;
                                    if (index % 1000 == 0)
                                    {
                                        Debug.Log("Populating segment: " + index);
                                    }
                                    if (index % 128 == 0)
                                    {
                                        HUDManager.StartStringHack = "Populating segment: " + index;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // After the whole scan, the frustrum's completion flag is cleared and the thread is kicked
        // again to cover every segment flagged in this call.
        if (bNeedGenThreadKick)
        {
            frustrum.mbSegmentsGenerated = false;
            WorldScript.instance.mTerrainGenThread.KickThread();
        }

        if (bNeedDiskThreadKick)
        {
            frustrum.mbSegmentsLoaded = false;
            WorldScript.instance.mDiskThread.KickDiskThread();
        }

        if (index > 0)
        {
            Debug.Log("Segment Manager populated " + index + " segments in " + timer.Elapsed);
        }

        return bSegmentAdded;
    }

    public void DiskUpdate()
    {
    }

    /// <summary>
    /// Queues every open archive that has a cache for compression, then opens and queues archives
    /// for any non-empty cache directories on disk that none of those already covers.
    /// </summary>
    public void FlushCache()
    {
        lock(mLock)
        {
            List<ZipArchive> oldCaches = new List<ZipArchive>();
            foreach(var foo in archives)
            {
                foreach(var bar in foo.Value)
                {
                    foreach(var thalamus in bar.Value)
                    {
                        if(thalamus.Value.mbHasCache)
                        {
                            WorldScript.instance.mDiskThread.mCompressionQueue.Enqueue(thalamus.Value);
                            oldCaches.Add(thalamus.Value);
                        }
                    }
                }
            }

            string basePath = DiskArchiver.GetCurrentSegmentPath();
            if(basePath != null)
            {
                string[] cacheDirs = Directory.GetDirectories(basePath, "*.cache");
                foreach(string dir in cacheDirs)
                {
                    DirectoryInfo info = new DirectoryInfo(dir);
                    // The zip name is the full directory path up to its last ".cache", compared
                    // case-insensitively with the paths of the archives queued above.
                    string zipName = dir.Substring(0, dir.LastIndexOf(".cache"));
                    bool bOpenAlready = false;

                    foreach(var archive in oldCaches)
                    {
                        if(archive.mPathname.Equals(zipName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            bOpenAlready = true;
                            break;
                        }
                    }

                    if(bOpenAlready == false)
                    {
                        string[] files = Directory.GetFiles(dir);
                        if(files.Length == 0) continue;

                        ZipArchive archive = new ZipArchive(zipName);
                        archive.mbHasCache = true;
                        long x, y, z;
                        DiskArchiver.GetCoordsFromName(zipName, out x, out y, out z);
                        // Names for which GetCoordsFromName returns an x of -1 are skipped.
                        if(x == -1) continue;

                        // AddArchive takes mLock again on the same thread, which a C# lock allows;
                        // it throws if that slot holds a different archive that is still in use.
                        AddArchive(archive, x, y, z);
                        WorldScript.instance.mDiskThread.mCompressionQueue.Enqueue(archive);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Queues at most one archive per call: the first open archive with a cache, otherwise the
    /// first non-empty cache directory on disk that parses to coordinates.
    /// </summary>
    public void SearchForCacheArchive()
    {
        lock(mLock)
        {
            foreach(var foo in archives)
            {
                foreach(var bar in foo.Value)
                {
                    foreach(var thalamus in bar.Value)
                    {
                        if(thalamus.Value.mbHasCache)
                        {
                            WorldScript.instance.mDiskThread.mCompressionQueue.Enqueue(thalamus.Value);
                            return;
                        }
                    }
                }
            }

            //If we didn't find one in the archive manager, we may have unnecessarily created an empty archive to check cache status
            string basePath = DiskArchiver.GetCurrentSegmentPath();
            if(basePath != null)
            {
                string[] cacheDirs = Directory.GetDirectories(basePath, "*.cache");

                // Counts every cache directory, including empty or unparsable ones that the loop
                // below skips.
                HUDManager.mnCompressWorkRemaining = cacheDirs.Length;
                foreach(string dir in cacheDirs)
                {
                    DirectoryInfo info = new DirectoryInfo(dir);
                    // Uses only the directory name, not the full path, before parsing coordinates
                    // from it.
                    string zipName = info.Name.Substring(0, info.Name.LastIndexOf(".cache"));
                    string[] files = Directory.GetFiles(dir);
                    //Is this kind of garbage check worth it? perhaps not... this only happens on startup and won't run during normal gameplay
                    if(files.Length == 0) continue;

                    long x, y, z;
                    DiskArchiver.GetCoordsFromName(zipName, out x, out y, out z);
                    if(x == -1) continue;

                    // May create, open and count a new archive; CheckCache then decides whether a
                    // cache really exists for it.
                    ZipArchive archive = GetArchive(x, y, z);
                    archive.CheckCache();
                    if(!archive.mbHasCache)
                    {
                        Debug.LogWarning("Found a cachedir but no zip? zipname: " + zipName + " file: " + dir);
                        // A cache directory whose archive reports no cache ends the search without
                        // trying the remaining directories.
                        return;
                    }

                    WorldScript.instance.mDiskThread.mCompressionQueue.Enqueue(archive);
                    return;
                }
            }
        }
    }
}
