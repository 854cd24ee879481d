/*
 * Runs a low-frequency gameplay loop on its own thread, alongside Unity's frame updates. Start
 * creates helpers and launches InternalUpdate, which calls DoThreadedUpdate, sleeps for whatever
 * remains of mrTargetUpdateMS and publishes timing in static fields until CleanUp sets mbQuit.
 * DoThreadedUpdate ticks the injection, custom object, mob, segment and item managers and
 * refreshes the HUD segment and entity counts. On the main thread, Update copies Time.time into
 * the static time field and does a one-time init that spawns bots once a PlayerInventory exists.
 */
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public class GameManager : MonoBehaviour
{
	public static GameManager instance = null;

	private int mnThreadedUpdates;

	public System.Random mRand;

	/// <summary>
	/// Static copy of Time.time, refreshed by Update every frame, so other threads can read it as a
	/// plain field.
	/// </summary>
	public static float time;

	/// <summary>
	/// The worker thread sets this to zero at the start of every pass.
	/// </summary>
	public static float WatchDogTimer;

	public GameObject mMobHolder;

	public PrefabHolder mPrefabHolder;

	public InjectionManager mInjectionManager;

	public bool mbDoFullEntityCheck;

	public static float mrPowerThisTick;

	public static float mrPowerLastTick;

	public Thread mUpdateThread;

	public static bool mbQuit = false;

	/// <summary>
	/// 1 when a pass fits its budget, otherwise elapsed time over target; for example, a 300 ms
	/// pass gives 1.5.
	/// </summary>
	public static float TimeStep;

	public float mrTargetUpdateMS = 200f;

	public float mrPreviousUpdateTime;

	public static float mrPreviousUpdateTimeStep;

	public static bool mbUpdateRunningSlowly = false;

	private bool mbGameActive;

	public bool HasGameStarted()
	{
		return WorldScript.instance.mbPlayerSpawned;
	}

	private void Start()
	{
		// The seed is fixed, so this generator yields the same sequence on every run.
		this.mRand = new System.Random(150276);
		GameManager.instance = this;
		GameManager.time = Time.time;
		this.mPrefabHolder = GameObject.Find("_Game").GetComponent<PrefabHolder>();
		this.mMobHolder = GameObject.Find("_Mobs");
		this.mInjectionManager = new InjectionManager();
		GameManager.mbQuit = false;
		// The worker loop starts here and runs until mbQuit is set; CleanUp sets that flag and
		// joins the thread.
		this.mUpdateThread = new Thread(new ThreadStart(this.InternalUpdate));
		this.mUpdateThread.Start();
		base.gameObject.AddComponent<ThreadWatchDog>();
		if (WorldScript.meGameMode == eGameMode.eSurvival)
		{
			base.gameObject.AddComponent<SurvivalWeatherManager>();
		}
	}

	private void Update()
	{
		GameManager.time = Time.time;
		// mbGameActive makes this block run once, on the first frame where
		// PlayerInventory.instance exists.
		if (!this.mbGameActive && PlayerInventory.instance != null)
		{
			UnityEngine.Debug.Log("Game doing one-time init!");
			this.mbGameActive = true;
			GameObject.Find("_Mobs").GetComponent<MobManager>().SpawnThreeBots();
		}
	}

	/// <summary>
	/// Asks the thread to stop, waits up to 10 s, and then leaves it to end with the process. A thread that is not running
	/// throws ThreadStateException, which is ignored here.
	/// </summary>
	public void CleanUp()
	{
		GameManager.mbQuit = true;
		try
		{
			if (!this.mUpdateThread.Join(10000))
			{
				this.mUpdateThread.IsBackground = true;
				UnityEngine.Debug.Log("Failed to close LF GP thread, aborting");
			}
		}
		catch (ThreadStateException)
		{
		}
		this.mUpdateThread = null;
	}

	/// <summary>
	/// Counts the player frustrum's segments for the HUD. A segment is ready when its generation is
	/// done and it does not have faces still waiting for a game object; segments waiting for one
	/// also make up the graphics queue. Null slots count toward the total only. Example: 10 slots
	/// with 2 null, 1 generating and 1 waiting gives a total of 10, 6 ready and 1 queued.
	/// </summary>
	private void UpdateSegmentInfo()
	{
		try
		{
			if (WorldScript.instance.mPlayerFrustrum != null)
			{
				int segmentCount = WorldScript.instance.mPlayerFrustrum.maSegments.Length;
				int readyCount = 0;
				int graphicsQueue = 0;
				for (int i = 0; i < segmentCount; i++)
				{
					bool ready = true;
					Segment segment = WorldScript.instance.mPlayerFrustrum.maSegments[i];
					if (segment != null)
					{
						if (!segment.mbInitialGenerationComplete)
						{
							ready = false;
						}
						if (segment.mbHasFaces && !segment.mbHasGameObject)
						{
							ready = false;
							graphicsQueue++;
						}
						if (ready)
						{
							readyCount++;
						}
					}
				}
				HUDManager.mnSegmentGraphicsQueue = graphicsQueue;
				HUDManager.mnTotalSegments = segmentCount;
				HUDManager.mnReadySegments = readyCount;
			}
		}
		catch (Exception)
		{
			// Any exception while reading segments ends the count for this pass and leaves the
			// previous HUD values in place.
			UnityEngine.Debug.Log("Warning, segment went null during frustrum bake calc!");
		}
	}

	/// <summary>
	/// Zeroes the HUD entity counters, then adds entity list sizes from every frustrum's generated,
	/// non-empty, non-destroyed segments. A failure in one frustrum is swallowed, what it already
	/// added stays, and the next frustrum is still scanned.
	/// </summary>
	private int UpdateEntityInfo()
	{
		HUDManager.mnLiveEntities = 0;
		HUDManager.mnSegmentsWithEntities = 0;
		int result = 0;
		for (int j = 0; j < WorldScript.instance.maFrustrums.Count; j++)
		{
			try
			{
				WorldFrustrum worldFrustrum = WorldScript.instance.maFrustrums[j];
				for (int k = 0; k < worldFrustrum.maSegments.Length; k++)
				{
					Segment segment = worldFrustrum.maSegments[k];
					if (segment == null || !segment.mbInitialGenerationComplete)
					{
						continue;
					}
					if (!segment.mbIsEmpty && !segment.mbDestroyed)
					{
						if (segment.mEntities != null)
						{
							bool hasEntities = false;
							for (int l = 0; l < segment.mEntities.Length; l++)
							{
								if (segment.mEntities[l] != null)
								{
									if (segment.mEntities[l].Count > 0)
									{
										hasEntities = true;
										HUDManager.mnLiveEntities += segment.mEntities[l].Count;
									}
								}
							}
							if (hasEntities)
							{
								HUDManager.mnSegmentsWithEntities++;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
		return result;
	}

	private void DoThreadedUpdate()
	{
		if (WorldScript.meGameMode == eGameMode.eSurvival)
		{
			// Survival keeps one tick of history: this tick's power total becomes last tick's, and
			// the tally restarts at zero.
			GameManager.mrPowerLastTick = GameManager.mrPowerThisTick;
			GameManager.mrPowerThisTick = 0f;
		}
		this.mInjectionManager.LowFrequencyUpdate();
		if (CustomObjectManager.instance != null)
		{
			CustomObjectManager.instance.LowFrequencyUpdate();
		}
		MobManager.instance.LowFrequencyUpdate();
		WorldScript.instance.mSegmentUpdater.LowFrequencyUpdate();
		// The flag is cleared before the check runs, so a request made during the check is kept
		// for the next pass.
		if (this.mbDoFullEntityCheck)
		{
			this.mbDoFullEntityCheck = false;
			WorldScript.instance.mSegmentUpdater.FullSegmentEntityCheck();
		}
		if (this.mnThreadedUpdates % 10 == 0)
		{
			this.UpdateSegmentInfo();
			this.UpdateEntityInfo();
		}
		ItemManager.instance.LowFrequencyUpdate();
	}

	public void InternalUpdate()
	{
		Stopwatch stopwatch = new Stopwatch();
		try
		{
			UnityEngine.Debug.Log("LF GP thread started");
			while (!GameManager.mbQuit)
			{
				GameManager.WatchDogTimer = 0f;
				stopwatch.Reset();
				stopwatch.Start();
				this.DoThreadedUpdate();
				stopwatch.Stop();
				this.mrPreviousUpdateTime = (float)stopwatch.Elapsed.TotalMilliseconds;
				// The sleep fills the rest of the target period; for example, a 35 ms pass against
				// the 200 ms target sleeps 165 ms. A pass of 200 ms or more takes the slow branch
				// and does not sleep at all.
				int sleepMs = (int)(this.mrTargetUpdateMS - this.mrPreviousUpdateTime);
				if (sleepMs > 0)
				{
					GameManager.TimeStep = 1f;
					Thread.Sleep(sleepMs);
					GameManager.mbUpdateRunningSlowly = false;
				}
				else
				{
					UnityEngine.Debug.Log(string.Concat(new object[]
					{
						"WARNING! LF GP TOOK",
						sleepMs,
						" TOO LONG TO UPDATE!"
					}));
					GameManager.TimeStep = this.mrPreviousUpdateTime / this.mrTargetUpdateMS;
					UnityEngine.Debug.Log("Timestep now " + GameManager.TimeStep);
					GameManager.mbUpdateRunningSlowly = true;
				}
				// The load is elapsed time over target, for example 35/200 = 0.175. The stored
				// time step is a third of TimeStep.
				GameManager.mrPreviousUpdateTimeStep = GameManager.TimeStep / 3f;
				HUDManager.LowFrequencyLoad = this.mrPreviousUpdateTime / this.mrTargetUpdateMS;
			}
		}
		catch (ThreadAbortException)
		{
			UnityEngine.Debug.Log("LF Gameplay thread killed with FIRE.");
		}
		catch (Exception e)
		{
			// Any other exception is logged and ends the loop, so low-frequency updates stop from
			// then on.
			UnityEngine.Debug.LogError("Exception in LF Gameplay thread");
			UnityEngine.Debug.LogException(e);
		}
		UnityEngine.Debug.Log("Low frequency Gameplay thread ending");
	}
}
