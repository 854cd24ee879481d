using System;
using UnityEngine;

/// <summary>
/// Figures the game and its worker threads write for the HUD, and the debug displays the `debug`
/// console command toggles: while a display is on, its figures are logged once a second.
/// </summary>
public class HUDManager : MonoBehaviour
{
	public static string mBuildString;
	public static string mPickString;
	public static string StartStringHack;
	public static bool mbHideHUDForScreenshot;

	public static double mrMaxUpdateTime;
	public static double mrMaxCleanupTime;
	public static int mnNodesCleaned;
	public static int mnReadySegments;
	public static int mnTotalSegments;
	public static int mnSegmentGraphicsQueue;
	public static int mnLiveEntities;
	public static int mnSegmentsWithEntities;
	public static int mnCompressWorkRemaining;
	/// <summary>
	/// Filled here once a second from DiskThread.CountSegmentsToBeSaved.
	/// </summary>
	public static int mnNodesQueuedForSave;
	public static int mnCurrentArchiveCount;
	public static int mnLastCompressTime;
	public static int mnArchiveCompressedCount;
	public static int mnInjectionsQueued;
	public static int mnInjectionsPerformed;
	public static int mnInjectionsFailed;
	public static int mnDiskEntitiesLoaded;
	public static int mnNodesInstantiated;
	public static int mnChildrenInstantiated;
	public static int mnWorldShifts;
	public static float LowFrequencyLoad;

	/// <summary>
	/// The names `debug` takes, and whether each display is on (DiskArchiver.WriteDebugSettings
	/// saves these).
	/// </summary>
	public static readonly string[] maDebugDisplayNames = { "segments", "entities", "disk", "injections", "timing" };
	public static bool[] mabDebugDisplays = new bool[5];

	float mrLogTimer;

	/// <summary>
	/// Toggles the named debug display; false for an unknown name.
	/// </summary>
	public static bool ConsoleToggle(string param)
	{
		int lnIndex = Array.IndexOf(maDebugDisplayNames, param);
		if (lnIndex < 0)
		{
			Console.Log("debug displays: " + string.Join(", ", maDebugDisplayNames));
			return false;
		}
		mabDebugDisplays[lnIndex] = !mabDebugDisplays[lnIndex];
		Console.Log("debug " + param + (mabDebugDisplays[lnIndex] ? " on" : " off"));
		return true;
	}

	/// <summary>
	/// Draws the immediate-mode parts of the HUD, which are drawn from here and not from their own
	/// OnGUI; nothing while the HUD is hidden for a screenshot.
	/// </summary>
	void OnGUI()
	{
		if (mbHideHUDForScreenshot)
			return;
		if (PlayerInventory.instance != null)
			PlayerInventory.instance.ManualGUI();
		if (PlayerStats.instance != null)
			PlayerStats.instance.ManualGUI();
		if (CopyPasteManager.instance != null)
			CopyPasteManager.instance.ManualGUI(128f);
		if (CreativeManager.instance != null && CreativeManager.instance.mbEnabled)
			CreativeManager.instance.ManualGUI(128f);
	}

	void Update()
	{
		mrLogTimer -= Time.deltaTime;
		if (mrLogTimer > 0f)
			return;
		mrLogTimer = 1f;

		mnNodesQueuedForSave = DiskThread.CountSegmentsToBeSaved();

		if (mabDebugDisplays[0])
			Debug.Log(string.Format("segments: {0}/{1} ready, graphics queue {2}, instantiated {3}, children {4}, cleaned {5}, world shifts {6}", mnReadySegments, mnTotalSegments, mnSegmentGraphicsQueue, mnNodesInstantiated, mnChildrenInstantiated, mnNodesCleaned, mnWorldShifts));
		if (mabDebugDisplays[1])
			Debug.Log(string.Format("entities: {0} live in {1} segments, {2} loaded from disk", mnLiveEntities, mnSegmentsWithEntities, mnDiskEntitiesLoaded));
		if (mabDebugDisplays[2])
			Debug.Log(string.Format("disk: save queue {0}, archives {1}, to compress {2}, compressed {3}, last compress {4} ms", mnNodesQueuedForSave, mnCurrentArchiveCount, mnCompressWorkRemaining, mnArchiveCompressedCount, mnLastCompressTime));
		if (mabDebugDisplays[3])
			Debug.Log(string.Format("injections: {0} queued, {1} performed, {2} failed", mnInjectionsQueued, mnInjectionsPerformed, mnInjectionsFailed));
		if (mabDebugDisplays[4])
			Debug.Log(string.Format("timing: max update {0:F2} ms, max cleanup {1:F2} ms, low frequency load {2:F2}, build '{3}', pick '{4}'", mrMaxUpdateTime, mrMaxCleanupTime, LowFrequencyLoad, mBuildString, mPickString));
	}
}
