/*
 * Keeps the scene's loose pickups. Other threads queue spawn requests under a lock, and Update
 * creates at most one per frame. UpdateCollision pulls settled pickups toward a position, hands
 * back one that comes close enough, and culls distant ones. Both paths share the list
 * maCollectables, which Update holds near 512 entries. Start must run before
 * QueueCollectableSpawn, because Start creates the queue and the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectableManager : MonoBehaviour {

	public ParticleSystem CollectParticles;

	public GameObject mCollectablePrefab;
	public GameObject mCurrencyPrefab;
	public GameObject mCollectableHolder;
	public GameObject mGlowStickPrefab;

	public static CollectableManager instance;

	public List<GameObject> maCollectables;

	/// <summary>
	/// Guards maSpawnQueue; it is static, so every manager instance shares this one lock.
	/// </summary>
	private static UnityEngine.Object SpawnQueueLock = new UnityEngine.Object();
	private List<CollectableQueueEntry> maSpawnQueue;

	private int mnUpdates;

	/// <summary>
	/// Compared with squared distances, so this value stands for a range of 512 world units.
	/// </summary>
	public float mrDumpRange = 512 * 512;

	// Use this for initialization
	void Start () {

		instance = this;

		mCollectableHolder = GameObject.Find("_Collectables");

		if(mCollectablePrefab == null)
		{
			Debug.LogError("Error, missing generic collectable prefab");
		}
		mCollectablePrefab.SetActive(false);

		if(mCurrencyPrefab == null)
		{
			Debug.LogError("Error, missing generic currency prefab");
		}
		mCurrencyPrefab.SetActive(false);

		if(mGlowStickPrefab == null)
		{
			Debug.LogError("Error, missing glowstick prefab");
		}
		mGlowStickPrefab.SetActive(false);

		maSpawnQueue = new List<CollectableQueueEntry>();

		maCollectables = new List<GameObject>();
	
	}
	
	// Update is called once per frame
	void Update () {

		mnUpdates++;

		// TryEnter lets the frame skip the queue instead of waiting while a producer is adding;
		// the entry is then taken on a later frame.
		if(System.Threading.Monitor.TryEnter(SpawnQueueLock))
		{
			try
			{
				if(maSpawnQueue.Count > 0)
				{
					// Oldest request first; creating one per frame spreads a burst of requests
					// over several frames.
					SpawnCollectable(maSpawnQueue[0].lUnityPos,maSpawnQueue[0].lType,maSpawnQueue[0].lnValue,maSpawnQueue[0].lForwards,maSpawnQueue[0].lrSpeed);
					maSpawnQueue.RemoveAt(0);
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(SpawnQueueLock);
			}
		}

		if( WorldScript.meGameMode == eGameMode.eCreative )
		{
			if(maCollectables.Count > 512)
			{
				// Only the list entry is removed, with no Destroy, so the object stays in the
				// scene but is no longer pulled, collected or culled here.
				maCollectables.RemoveAt(0);
			}
		}
		else
		{
			//More than 512?
			if(maCollectables.Count > 512)
			{
				// Checks one candidate per frame at a rotating index; with 600 entries and
				// mnUpdates at 1205 it inspects index 5.
				int lnIndex = (mnUpdates) % maCollectables.Count;

				ushort lType = maCollectables[lnIndex].GetComponent<CollectableScript>().mType;

				if(!BuildPermissionScript.IsResource(lType) && !BuildPermissionScript.IsCraftable(lType))
				{
					Destroy(maCollectables[lnIndex]);
					maCollectables.RemoveAt(lnIndex);
				}
			}
		}

		if(Input.GetKeyDown(KeyCode.G))
		{
			// Spawns a glow stick one unit above the local player, facing where the player faces;
			// Prepare runs before SetActive.
			Vector3 lPlayerPos = WorldScript.instance.localPlayerInstance.mPosition + Vector3.up;
			
			GameObject lGlowStick = (GameObject)Instantiate(mGlowStickPrefab, lPlayerPos, Quaternion.identity);
			lGlowStick.transform.parent = mCollectableHolder.transform;
			lGlowStick.transform.position = lPlayerPos;
			lGlowStick.transform.forward = WorldScript.instance.localPlayerInstance.mForwards;

			lGlowStick.GetComponent<PhysicsObjectScript>().Prepare();

			lGlowStick.SetActive(true);
		}

		for(int lnCol = 0; lnCol < maCollectables.Count; ++lnCol)
		{
		}

	}

	/// <summary>
	/// Blocks on the lock until it is free; the Instantiate for this request happens later, in
	/// Update.
	/// </summary>
	public void QueueCollectableSpawn(Vector3 lUnityPos, ushort lType, int lnValue, Vector3 lForwards, float lrSpeed)
	{
		System.Threading.Monitor.Enter(SpawnQueueLock);
		try
		{
			CollectableQueueEntry lEntry;
			lEntry = new CollectableQueueEntry();
			lEntry.lUnityPos = lUnityPos;
			lEntry.lType = lType;
			lEntry.lnValue = lnValue;
			lEntry.lForwards = lForwards;
			lEntry.lrSpeed = lrSpeed;

			maSpawnQueue.Add(lEntry);
		}
		finally
		{
			System.Threading.Monitor.Exit(SpawnQueueLock);
		}
	}

	public void SpawnCollectable( Vector3 lUnityPos, ushort lType, int lnValue, Vector3 lForwards, float lrSpeed)
	{
		// A zero forward vector cannot orient a transform, so straight up is used instead.
		if(lForwards == Vector3.zero)
		{
			lForwards = Vector3.up;
		}

		if(lType == 0)
		{
			Debug.LogError("Can't spawn type 0!");
		}

		GameObject lCurrency = (GameObject)Instantiate(mCollectablePrefab, lUnityPos, Quaternion.identity);
		lCurrency.transform.parent = mCollectableHolder.transform;
		lCurrency.transform.position = lUnityPos;
		lCurrency.transform.forward = lForwards;
		// Scales the prefab's spread factor before activation, because CollectableScript.Start
		// reads mrSpeed for its random launch velocity.
		lCurrency.GetComponent<CollectableScript>().mrSpeed *= lrSpeed;
		lCurrency.GetComponent<CollectableScript>().SetType(lType, lnValue);
		
		lCurrency.SetActive(true);

		maCollectables.Add(lCurrency);
	}

	public CollectableScript UpdateCollision(Vector3 lPos, float lrMagRange, float lrMagStrength, float lrCollectRange)
	{
		// Both ranges are squared so they can be compared against sqrMagnitude.
		lrMagRange *= lrMagRange;
		lrCollectRange *= lrCollectRange;

		CollectableScript lCollected = null;

		for(int lnCol = 0; lnCol < maCollectables.Count; ++lnCol)
		{
			CollectableScript lColScript = maCollectables[lnCol].GetComponent<CollectableScript>();

			// Only pickups that have settled and have existed for at least two seconds are pulled
			// or collected.
			if(lColScript.mbOnGround == false)
				continue;

			if(lColScript.mrAwakeTime < 2.000f)
			{
				continue;
			}

			Vector3 lDiff = lPos-lColScript.mUnityPosition;
			float lrPlayerDist = lDiff.sqrMagnitude;
			if(lrPlayerDist < lrMagRange)
			{
				// Pull falls off linearly with squared distance. With magnet range 4 (16 squared)
				// and squared distance 4, the factor is 1 - 0.25 = 0.75 times the strength,
				// applied toward lPos.
				float lAdjust = lrPlayerDist /lrMagRange;

				lAdjust = 1.000f - lAdjust;


				lAdjust *= lrMagStrength;

				lDiff.Normalize();
				// Pull is added only while the pickup moves slower than 2 units per second.
				if(lColScript.mVel.sqrMagnitude < 4.000f)
				{
					lColScript.mVel += lAdjust * lDiff;
				}

				// Returns at once, so at most one pickup is collected per call. The caller gets
				// its script after Destroy has been called on its GameObject.
				if(lrPlayerDist < lrCollectRange)
				{
					lCollected = maCollectables[lnCol].GetComponent<CollectableScript>();

					CollectParticles.transform.position = lColScript.mUnityPosition;

					CollectParticles.Emit(20);

					Destroy(maCollectables[lnCol]);
					maCollectables.RemoveAt(lnCol);
					lnCol--;
					return lCollected;
				}
			}
			else if (lrPlayerDist > mrDumpRange)
			{
				ushort lType = lColScript.mType;

				if(!BuildPermissionScript.IsResource(lType) && !BuildPermissionScript.IsCraftable(lType))
				{
					Destroy(maCollectables[lnCol]);
					maCollectables.RemoveAt(lnCol);
					lnCol--;
				}
			}
		}

		return lCollected;
	}

	public void SpawnDoodad()
	{

	}
}
