/*
 * Runs a background worker that handles the world's disk work in a loop. On each pass it handles
 * at most one world frustrum, one machine frustrum and one finished segment from the clean-up
 * queue, then lets the preview and custom managers do their disk updates. Archive compression runs
 * only on passes where none of those found work. When no step found work, the thread sleeps for up
 * to five seconds on an event that KickDiskThread or CleanUp can signal. Start must run before
 * KickDiskThread, and CleanUp stops the thread so Start can run again.
 */
using System;
using System.Threading;
using UnityEngine;

public class DiskThread
{
	public Thread mDiskThread;
	public DiskProcessor mDiskProcessor;
	public WorldScript mWorld;
	/// <summary>
	/// Segments queued here are saved by the disk processor, then handed on to WorldScript's own
	/// clean-up queue.
	/// </summary>
	public ConcurrentQueue<Segment> mCleanUpQueue;
	public ConcurrentQueue<ZipArchive> mCompressionQueue;
	/// <summary>
	/// Created fresh by each Start and signalled to wake the worker early from its idle wait.
	/// </summary>
	private AutoResetEvent ewh;
	public bool mbQuit;
	public bool mbCompressionAllowed;
	
	public static float WatchDogTimer = 0f;
	
	public DiskThread(WorldData data)
	{
		mDiskProcessor = new DiskProcessor(this);
		mCleanUpQueue = new ConcurrentQueue<Segment>();
		mCompressionQueue = new ConcurrentQueue<ZipArchive>();
		mWorld = WorldScript.instance;
		mDiskProcessor.Init(data);
	}
	
	public void Start()
	{
		// A non-null thread means the previous run was not stopped with CleanUp, which nulls this
		// field.
		if(mDiskThread != null)
		{
			throw new Exception("Disk Thread not closed before restart");
		}
		mbQuit = false;
		ewh = new AutoResetEvent(false);
		mDiskThread = new Thread(InternalUpdate);
		mDiskThread.Start();
	}
	
	public void CleanUp()
	{
		mbQuit = true;
		if(ewh == null)
		{
			return;
		}
		if(mDiskThread == null)
		{
			return;
		}
		// Wakes the worker if it is idle, so it sees mbQuit without waiting out its five-second
		// timeout.
		ewh.Set();
		try
		{
			// The thread gets up to 10 seconds to finish its current pass before it is left to end
			// with the process.
			if(!mDiskThread.Join(10000))
			{
				mDiskThread.IsBackground = true;
				Debug.Log("Failed to close disk thread, aborting");
			}
		}
		catch(ThreadStateException){}
		mDiskProcessor.CleanUp();
		mDiskThread = null;
	}
	
	public void KickDiskThread()
	{
		// ewh is null until Start has run, so this must not be called before Start.
		ewh.Set();
	}
	
	private void InternalUpdate()
	{
		int nCacheUpdateTimer = 0;
		try
		{
			Debug.Log("Disk thread started");
			while(!mbQuit)
			{
				WatchDogTimer = 0f;
				bool fl = ProcessFrustrum();
				bool ml = ProcessMachineFrustrum();
				bool cl = ProcessCleanUpQueue();
				
				bool pl = false;
				if(CustomObjectPreviewManager.instance != null)
				{
					pl = CustomObjectPreviewManager.instance.DiskUpdate();
				}
				
				bool al = false;
				if(!fl && !ml && !cl && !pl)
				{
					// only do this part if there are no Frustrums left to process
					if(mbCompressionAllowed)
					{
						al = CompressArchives();
					}
				}
				// The custom manager updates on every 30th pass, or on any pass where no world
				// frustrum was processed; with frustrums busy on every pass it runs on passes 0,
				// 30, 60 and so on.
				if(nCacheUpdateTimer % 30 == 0 || !fl)
				{
					WorldScript.instance.mCustomManager.DiskUpdate();
				}
				if(!fl && !ml && !cl && !pl && !al)
				{
					// we have done all the work we need to do
					// get some rest little buddy!
					ewh.WaitOne(5000);
				}
				nCacheUpdateTimer++;
			}
			Debug.Log("Disk thread terminated");
			// Once the loop ends, segments still awaiting a save are only counted and logged, not
			// saved here.
			int ul = CountSegmentsToBeSaved();
			if(ul > 0)
			{
				Debug.LogWarning("WARNING! THERE WERE " + ul + " SEGMENTS LEFT THAT NEEDED SAVING WHEN THE GAME ENDED!");
			}
		}
		catch(ThreadAbortException)
		{
			Debug.LogWarning("Disk thread killed with FIRE.");
		}
		# pragma warning disable 0168
		catch(Exception e)
		{
			Debug.LogError("Exception in Disk thread");
			Debug.LogException(e);
		}
		# pragma warning restore 0168
	}
	
	private bool ProcessFrustrum()
	{
		WorldFrustrum frustrum = SelectFrustrum();
		if(frustrum != null)
		{
			mDiskProcessor.ProcessFrustrum(frustrum);
			return true;
		}
		return false;
	}
	
	private bool ProcessMachineFrustrum()
	{
		MachineFrustrum frustrum = SelectMachineFrustrum();
		if(frustrum != null)
		{
			mDiskProcessor.ProcessMachineFrustrum(frustrum);
			return true;
		}
		return false;
	}
	
	private bool ProcessCleanUpQueue()
	{
		// Returns true whenever the queue is non-empty, even if the head is not ready, so the
		// worker keeps polling instead of sleeping while items wait.
		if(mCleanUpQueue.Count > 0)
		{
			Segment seg;
			if(mCleanUpQueue.TryPeek(out seg))
			{
				// Items are taken strictly in order: a head that is still processing or still
				// dirty holds back everything behind it.
				if(seg.mbProcessing == true || seg.mbDirty)
				{
					// The queue head is dirty!
					Debug.Log("disk thread: clean up queue has items, but head item is not done processing");
				}
				else
				{
					if(mCleanUpQueue.TryDequeue(out seg))
					{
						mDiskProcessor.ProcessSegment(seg);
						WorldScript.instance.mCleanUpQueue.Enqueue(seg);
					}
				}
			}
			return true;
		}
		return false;
	}
	
	private bool CompressArchives()
	{
		// With an empty queue and the compress-during-play setting, the segment manager searches
		// for an archive; the count is checked again below, so anything that search queues is
		// handled on this pass.
		if( mCompressionQueue.Count == 0 )
		{
			if( PersistentSettings.cacheUsage == CacheUsageType.CompressDuringPlay )
			{
				SegmentManagerThread.instance.SearchForCacheArchive();
			}
		}
		
		if( mCompressionQueue.Count > 0 )
		{
			ZipArchive archive;
			if( mCompressionQueue.TryDequeue( out archive ))
			{
				archive.CompressCache();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts segments in active frustrums that have pending work, whose save was requested, and
	/// that are not processing, not queueing orders and eligible for save.
	/// </summary>
	public static int CountSegmentsToBeSaved()
	{
		int count = 0;
		for(int i = 0; i < WorldScript.instance.maFrustrums.Count; i++)
		{
			WorldFrustrum frustrum = WorldScript.instance.maFrustrums[i];
			if(!frustrum.mbActive)
			{
				// is inactive... ignore
				continue;
			}
			if(!frustrum.mbDoShift && frustrum.mbSegmentsLoaded && !frustrum.mbChanged)
			{
				// has no work to do... ignore
				continue;
			}
			for(int j = 0; j < frustrum.maSegments.Length; j++)
			{
				Segment segment = frustrum.maSegments[j];
				if(segment == null)
				{
					continue;
				}
				if(!segment.mbSaveRequested)
				{
					continue;
				}
				if(segment.mbProcessing || segment.mbOrdersQueueing ||
				   !segment.IsEligibleForSave())
				{
					// is in the middle of processing, or being built... ignore
					continue;
				}
	            count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Returns the first active frustrum in list order whose segments are unloaded or which has
	/// changed, so earlier frustrums take priority.
	/// </summary>
	private WorldFrustrum SelectFrustrum()
	{
		for(int i = 0; i < WorldScript.instance.maFrustrums.Count; i++)
		{
			WorldFrustrum frustrum = WorldScript.instance.maFrustrums[i];
			if(!frustrum.mbActive)
			{
				// is inactive... ignore
				continue;
			}
			if(!frustrum.mbSegmentsLoaded || frustrum.mbChanged)
			{
				// these are the frustrums that need work to do
				return frustrum;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Machine frustrums have no active flag here; the first one that needs loading or is marked
	/// changed is returned.
	/// </summary>
	private MachineFrustrum SelectMachineFrustrum()
	{
		for(int i = 0; i < WorldScript.instance.mMachineFrustrums.Count; i++)
		{
			MachineFrustrum frustrum = WorldScript.instance.mMachineFrustrums[i];
			if(frustrum.mbRequiresLoading || frustrum.mbChanged)
			{
				// these are the machine frustrums that need work to do
				return frustrum;
			}
		}
		return null;
	}
}
