/*
 * Spawns minion bots and queues build orders for them. Awake stores the component in a static
 * singleton. Start sets a default throne position, finds the "_Mobs" scene object that becomes the
 * parent of every spawned bot, and creates the brain list. Once the game has started, Update moves
 * the throne position to just above the local player each frame, and it spawns bots from key
 * presses. Only builder bots spawned with N are added to the brain list that LowFrequencyUpdate
 * counts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MobManager : MonoBehaviour
{
	public GameObject PowerBotPrefab, ConstructorBotPrefab, AntiAir, BuilderMinion;
	GameObject MobHolder;
	public static MobManager instance;
	/// <summary>
	/// Brains of builder bots spawned by the N key; this list is filled only in Update.
	/// </summary>
	List<MinionBrainScript> maMinionBrains;
	public Vector3 mThronePos;

	public Queue<MinionOrder> maOrders;



    // Use this for initialization
	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		mThronePos = new Vector3(128, 0, 128);


		MobHolder = GameObject.Find("_Mobs");
		maMinionBrains = new List<MinionBrainScript>();
		
	}

	/// <summary>
	/// Tallies busy and free brains from maMinionBrains; the counts stay local to the method.
	/// </summary>
	public void LowFrequencyUpdate()
	{
		int lnFreeCount = 0;
		int lnBusyCount = 0;
		for (int i = 0; i < maMinionBrains.Count; i++)
		{
			if (maMinionBrains[i].mbBusy)
				lnBusyCount++;
			else
				lnFreeCount++;

		}
		
	}

	

    void Update()
    {
        if (WorldScript.instance.HasGameStarted())
        {
            // Replaces the Start default each frame once play begins, so the throne sits 2 units
            // above the local player.
            mThronePos = WorldScript.instance.localPlayerInstance.mPosition + new Vector3(0, 2, 0);
        }

		// Shift+B spawns the three-bot set, but only when the quality level index is 3 or higher.
		if ((Input.GetKeyDown(KeyCode.B)) && (Input.GetKey(KeyCode.LeftShift)) && (QualitySettings.GetQualityLevel() >= 3))
		{
			SpawnThreeBots();
		}

		if (Input.GetKeyDown(KeyCode.N))
		{
			Vector3 lSpawnPos;
			GameObject lBot;

			int lnRange = 16;

			int lnRandX, lnRandZ;
			// Integer Random.Range excludes its maximum, so offsets run from -16 to 15. Multiplied
			// by 8 and added to 150, that gives x and z from 22 to 270 in steps of 8, with the bot
			// dropped in from height 200.
			lnRandX = UnityEngine.Random.Range(-lnRange, lnRange);
			lnRandZ = UnityEngine.Random.Range(-lnRange, lnRange);
			lSpawnPos = new Vector3(150 + lnRandX * 8, 200, 150 + lnRandZ * 8);

			lBot = (GameObject)GameObject.Instantiate(BuilderMinion, lSpawnPos, Quaternion.identity);
			lBot.transform.parent = MobHolder.transform;
			lBot.transform.position = lSpawnPos;
			lBot.SetActive(true);
			maMinionBrains.Add(lBot.GetComponent<BuildBotScript>().mBrain);
		}
    }

	/// <summary>
	/// Packs block coordinates and a cube type into a MinionOrder and appends it to maOrders in
	/// first-in, first-out order; maOrders must exist before this is called.
	/// </summary>
	public void Build(long lnX, long lnY, long lnZ, eCubeTypes leType)
	{
		MinionOrder lOrder = new MinionOrder();
		lOrder.mnX = lnX;
		lOrder.mnY = lnY;
		lOrder.mnZ = lnZ;
		lOrder.meType = leType;
		maOrders.Enqueue(lOrder);
	}

	/// <summary>
	/// Spawns one power bot, one constructor bot and one anti-air unit. Each goes to its own random
	/// point on the same 8-unit grid the N key uses and is parented under the mobs holder; none are
	/// added to maMinionBrains.
	/// </summary>
	public void SpawnThreeBots()
	{
		Debug.Log("Spawning 3 bots!");
		Vector3 lSpawnPos;
		GameObject lBot;

		int lnRange = 16;

		int lnRandX, lnRandZ;
		lnRandX = UnityEngine.Random.Range(-lnRange, lnRange);
		lnRandZ = UnityEngine.Random.Range(-lnRange, lnRange);
		lSpawnPos = new Vector3(150 + lnRandX * 8, 200, 150 + lnRandZ * 8);

		lBot = (GameObject)GameObject.Instantiate(PowerBotPrefab, lSpawnPos, Quaternion.identity);
		lBot.transform.parent = MobHolder.transform;
		lBot.transform.position = lSpawnPos;
		lBot.SetActive(true);


		lnRandX = UnityEngine.Random.Range(-lnRange, lnRange);
		lnRandZ = UnityEngine.Random.Range(-lnRange, lnRange);
		lSpawnPos = new Vector3(150 + lnRandX * 8, 200, 150 + lnRandZ * 8);
		lBot = (GameObject)GameObject.Instantiate(ConstructorBotPrefab, lSpawnPos, Quaternion.identity);
		lBot.transform.parent = MobHolder.transform;
		lBot.transform.position = lSpawnPos;
		lBot.SetActive(true);


		lnRandX = UnityEngine.Random.Range(-lnRange, lnRange);
		lnRandZ = UnityEngine.Random.Range(-lnRange, lnRange);
		lSpawnPos = new Vector3(150 + lnRandX * 8, 200, 150 + lnRandZ * 8);

		lBot = (GameObject)GameObject.Instantiate(AntiAir, lSpawnPos, Quaternion.identity);
		lBot.transform.parent = MobHolder.transform;
		lBot.transform.position = lSpawnPos;
		lBot.SetActive(true);
	}
}
