/*
 * Creates and destroys world objects through two concurrent queues. SpawnObject builds a wrapper
 * holding a spawn order and queues it. ClearObject queues the same wrapper for removal. Update
 * drains the spawn queue first, so a wrapper queued for both before a frame is created and then
 * destroyed in that frame. If a clear is handled while the wrapper has no object yet, clearing its
 * spawn order makes the spawn loop skip it. Prefab templates come from SpawnableObjectScript
 * instances found at Start and are indexed by their enum value.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectSpawnOrder {
	public int mnSpawnTypeID;
	public byte mFlags;
}

public class GameObjectWrapper {
	/// <summary>
	/// True from instantiation until DropObject; it decides whether a removal destroys objects or
	/// cancels the spawn.
	/// </summary>
	public bool mbHasGameObject;
	public List<GameObject> mGameObjectList;
	public eGameObjectWrapperType mType;
	
	public long mnX,mnY,mnZ;
	public Vector3 mUnityPosition;

	public GameObjectWrapperItemData mItemData;
	/// <summary>
	/// Non-null only while a spawn is pending; it is cleared on instantiation or cancellation.
	/// </summary>
	public GameObjectSpawnOrder mSpawnOrder;
}

public class GameObjectWrapperItemData {
	public ItemBase mItem;
	public Vector3 mVelocity;
	public bool mbOnGround;
	public bool mbDoDust;
	public float mrAwakeTime;
	public float mrSleepTime;
	
	public float mrLifeRemaining;
	
	public GameObjectWrapperItemData(ItemBase item) {
		mItem = item;
	}
}

public class SpawnableObjectManagerScript : MonoBehaviour {

	public static SpawnableObjectManagerScript instance;

	[HideInInspector]
	public GameObject[] maSpawnableObjects;

	private ConcurrentQueue<GameObjectWrapper> mSpawnQueue;
	private ConcurrentQueue<GameObjectWrapper> mDeleteQueue;

	void Awake() {
		instance = this;

		mSpawnQueue = new ConcurrentQueue<GameObjectWrapper>();
		mDeleteQueue = new ConcurrentQueue<GameObjectWrapper>();
	}

	// Use this for initialization
	void Start () {
		
		// Table of 31 slots indexed by the int value of spawnableObjectID.
		maSpawnableObjects = new GameObject[31];

		SpawnableObjectScript[] scripts = FindObjectsOfType(typeof(SpawnableObjectScript)) as SpawnableObjectScript[];

		foreach(SpawnableObjectScript script in scripts) {
			int lnProperID = (int) script.spawnableObjectID;

			// Templates are deactivated so only the clones made in InstantiateObject show in the
			// scene.
			script.gameObject.SetActive(false);

			maSpawnableObjects[lnProperID] = script.gameObject;
		}

		Debug.Log("cached " + scripts.Length + " spawnable object types!");
	}

	// Update is called once per frame
	void Update () {
		// add new objects to the world
		if(mSpawnQueue.Count > 0) {
			while(mSpawnQueue.Count > 0) {
				GameObjectWrapper wrapper;
				if(mSpawnQueue.TryDequeue(out wrapper) == false) {
					break;
				}

				if(wrapper.mSpawnOrder == null) {
					continue;
				}

				InstantiateObject(wrapper);
            }
        }

		// remove objects from the world
		if(mDeleteQueue.Count > 0) {
			while(mDeleteQueue.Count > 0) {
				GameObjectWrapper removal;
				if(mDeleteQueue.TryDequeue(out removal) == false) {
					break;
				}

				// Wrappers cleared before instantiation have nothing to destroy, so their pending
				// spawn is cancelled instead.
				if(removal.mbHasGameObject) {
					DropObject(removal);
				} else {
					removal.mSpawnOrder = null;
				}
			}
		}
	}

	private void InstantiateObject(GameObjectWrapper wrapper) {
		GameObjectSpawnOrder spawn = wrapper.mSpawnOrder;
		Debug.Log("About to Instiantiate " + (SpawnableObjectEnum) spawn.mnSpawnTypeID);
		// orientation

		Quaternion q = SegmentCustomRenderer.GetRotationQuaternion(spawn.mFlags);

		Vector3 unityCoords = WorldScript.instance.mPlayerFrustrum.GetCoordsToUnity(wrapper.mnX,wrapper.mnY,wrapper.mnZ);

		// Centres the object in its cube; for example, Unity coordinates (10, 3, -4) become (10.5,
		// 3.5, -3.5).
		unityCoords = unityCoords + new Vector3(0.5f,0.5f,0.5f);

		// fetch from wrapper type
		GameObject toSpawn = maSpawnableObjects[spawn.mnSpawnTypeID];

		if(toSpawn == null) {
			Debug.LogError("Missing " + spawn.mnSpawnTypeID + " prefab on Spawnable Objects!");
		}

		if(wrapper.mGameObjectList == null) {
			wrapper.mGameObjectList = new List<GameObject>();
		}

		GameObject newObject = Instantiate(toSpawn,unityCoords,q) as GameObject;

		// Clones of deactivated templates start inactive, so each one is switched on here.
		newObject.SetActive(true);

		wrapper.mGameObjectList.Add(newObject);

		wrapper.mSpawnOrder = null;
		wrapper.mUnityPosition = unityCoords;
		wrapper.mbHasGameObject = true;

		if(wrapper.mType == eGameObjectWrapperType.Item) {
			// Item wrappers get an ItemScript bound back to the wrapper.
			newObject.AddComponent<ItemScript>().SetWrapper(wrapper);
        }
	}

	private void DropObject(GameObjectWrapper wrapper) {
		// Destroys every object in the list, skipping entries that are already null, then empties
		// the list so the wrapper can be reused.
		for(int i = 0; i < wrapper.mGameObjectList.Count; i++) {
			GameObject lGameObject = wrapper.mGameObjectList[i];

			if(lGameObject != null) {
				Destroy(lGameObject);
			}
		}

		wrapper.mGameObjectList.Clear();

		wrapper.mbHasGameObject = false;
		Debug.Log("Removed GameObject from wrapper");
    }

	public GameObjectWrapper SpawnObject(Segment s,ushort cube, long x,long y,long z,byte flags) {
		// gets standard spawnable override (if possible)
		SpawnableObjectEnum toSpawn = GetSpawnableType(cube,flags);
		// Cube types with no mapping fall through to UnknownItem, not Num.
		if(toSpawn	== SpawnableObjectEnum.Num) {
			return null;
		}

		// if we got one, pass on the information
		return SpawnObject(s,eGameObjectWrapperType.StaticModel,toSpawn,x,y,z,flags);
	}

	// asynchronously spawns an object type
	public GameObjectWrapper SpawnObject(Segment s,eGameObjectWrapperType wrapperType,
		SpawnableObjectEnum modelType, long x,long y,long z,byte flags) {
		GameObjectWrapper wrapper = new GameObjectWrapper();

		wrapper.mType = wrapperType;

		wrapper.mnX = x;
		wrapper.mnY = y;
		wrapper.mnZ = z;

		GameObjectSpawnOrder lso = new GameObjectSpawnOrder();
		lso.mFlags = flags;
		lso.mnSpawnTypeID = (int) modelType;

		wrapper.mSpawnOrder = lso;

		mSpawnQueue.Enqueue(wrapper);
		return wrapper;
	}

	private SpawnableObjectEnum GetSpawnableType(ushort cube,byte flags) {
		
		switch(cube) {
		case 20:
			// Bit 1 is tested before bit 2, so flags 3 gives TorchFloor; cube 20 with neither bit
			// set gives TorchWall.
			if((flags & 1) > 0) {
				return SpawnableObjectEnum.TorchFloor;
			}
			if((flags & 2) > 0) {
				return SpawnableObjectEnum.TorchRoof;
			}
			return SpawnableObjectEnum.TorchWall;
		}

		return SpawnableObjectEnum.UnknownItem;
	}

	public void ClearObject(GameObjectWrapper obj) {
		// Objects still waiting in the spawn queue have their spawn cancelled by Update.
		// queue for the world thread to destroy (authority)
		mDeleteQueue.Enqueue(obj);
    }

}
