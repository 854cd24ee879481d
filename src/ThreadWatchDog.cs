/*
 * Adds each frame's elapsed time to the watchdog timers of several worker classes and, in survival
 * mode, shows a crash warning once the game manager timer passes five seconds.
 */
using UnityEngine;

public class ThreadWatchDog : MonoBehaviour
{
	void Start ()
	{
	}
	
	void Update()
	{
        DiskThread.WatchDogTimer += Time.deltaTime;
        SegmentManagerThread.WatchDogTimer += Time.deltaTime;
        NodeWorkerThread.WatchDogTimer += Time.deltaTime;
        SegmentMeshRenderer.WatchDogTimer += Time.deltaTime;
        TerrainGenThread.WatchDogTimer += Time.deltaTime;

        GameManager.WatchDogTimer += Time.deltaTime;

        // The warning is set again every frame for as long as this condition holds.
        if (WorldScript.meGameMode == eGameMode.eSurvival && GameManager.WatchDogTimer > 5)
        {
            UIManager.instance.SetInfoText("The Gameplay thread has crashed!" +
                "\nPlease send your log files to bugs@game-studio.example\n", 1.0f);
        }
	}
}
