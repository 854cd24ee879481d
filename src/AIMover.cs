/*
 * Moves items one at a time between two storage hoppers, using a modelled robot that walks cell by
 * cell. LowFrequencyUpdate drives the controller: it searches outward for a hopper to take from,
 * then one to deliver to, and then plans the robot's next waypoint. UnityUpdate links the spawned
 * model once, updates the lights and readouts, and calls UpdateAI every frame to move the robot.
 * When UpdateAI gets close to its waypoint, it sets mbAIRequestsNextSquare. The next
 * LowFrequencyUpdate answers that request through GetBestAISquare. A hopper coordinate of
 * long.MinValue means no hopper is known, and only the X component is ever tested for this.
 */
using System.IO;
using UnityEngine;

public class AIMover : SegmentEntity
{
	/// <summary>
	/// The spawned wrapper is a static model, and its children are looked up later in UnityUpdate.
	/// Setting all nine hopper coordinates to long.MinValue marks them as unknown, so the
	/// controller starts by searching.
	/// </summary>
	public AIMover(Segment segment, long x, long y, long z, byte flags, ushort lValue) : base(eSegmentEntity.AIMover, x, y, z, Vector3.zero, segment)
	{
		this.mbNeedsLowFrequencyUpdate = true;
		this.mbNeedsUnityUpdate = true;
		this.mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.AIMover, x, y, z, flags);
		this.mnSearchHopperX = long.MinValue;
		this.mnSearchHopperY = long.MinValue;
		this.mnSearchHopperZ = long.MinValue;
		this.mnFromHopperX = long.MinValue;
		this.mnFromHopperY = long.MinValue;
		this.mnFromHopperZ = long.MinValue;
		this.mnToHopperX = long.MinValue;
		this.mnToHopperY = long.MinValue;
		this.mnToHopperZ = long.MinValue;
	}

	public override void UnityUpdate()
	{
		this.mnUnityUpdates++;
		// The children can only be read after the wrapper's game object exists, so linking happens
		// once, on the first frame that it does. Until then, the method returns early and UpdateAI
		// does not run.
		if (!this.mbLinkedToGO)
		{
			if (!this.mWrapper.mbHasGameObject)
			{
				Debug.Log("AIMover awaiting GO spawn?");
				return;
			}
			if (this.mWrapper.mGameObjectList == null)
			{
				Debug.LogError("AIMover missing game object #0?");
			}
			if (this.mWrapper.mGameObjectList[0].gameObject == null)
			{
				Debug.LogError("AIMover missing game object #0 (GO)?");
			}
			this.ControlledAI = this.mWrapper.mGameObjectList[0].transform.Search("BuilderMinion").gameObject;
			this.ReadoutText = this.mWrapper.mGameObjectList[0].transform.Search("ReadoutText").gameObject.GetComponent<TextMesh>();
			this.AIText = this.mWrapper.mGameObjectList[0].transform.Search("AIText").gameObject.GetComponent<TextMesh>();
			this.HeldCube = this.mWrapper.mGameObjectList[0].transform.Search("Held Cube").gameObject;
			// The held cube starts hidden. It is shown only between a successful collect and the
			// matching drop-off.
			this.HeldCube.SetActive(false);
			this.mUnityPos = this.mWrapper.mGameObjectList[0].transform.position;
			this.mAIPos = this.ControlledAI.transform.position;
			this.mbLinkedToGO = true;
			this.AIText.gameObject.SetActive(false);
			this.ToLight = this.mWrapper.mGameObjectList[0].transform.Search("ToLight").gameObject.light;
			this.FromLight = this.mWrapper.mGameObjectList[0].transform.Search("FromLight").gameObject.light;
		}
		// Light colours: blue means this hopper is known. Red means it is unknown and not being
		// searched for. Alternating red and green means it is being searched for now. The colour
		// changes at frame 0 and frame 15 of each 30-frame cycle, so the light blinks once every
		// 30 UnityUpdate calls.
		if (this.mnFromHopperX == long.MinValue)
		{
			if (this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeFrom)
			{
				if (this.mnUnityUpdates % 30 == 0)
				{
					this.FromLight.color = Color.red;
				}
				if (this.mnUnityUpdates % 30 == 15)
				{
					this.FromLight.color = Color.green;
				}
			}
			else
			{
				this.FromLight.color = Color.red;
			}
		}
		else
		{
			this.FromLight.color = Color.blue;
		}
		if (this.mnToHopperX == long.MinValue)
		{
			if (this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeTo)
			{
				if (this.mnUnityUpdates % 30 == 0)
				{
					this.ToLight.color = Color.red;
				}
				if (this.mnUnityUpdates % 30 == 15)
				{
					this.ToLight.color = Color.green;
				}
			}
			else
			{
				this.ToLight.color = Color.red;
			}
		}
		else
		{
			this.ToLight.color = Color.blue;
		}
		// The text is rebuilt only every 60th frame, which keeps string building off most frames.
		if (this.mnUnityUpdates % 60 == 0)
		{
			this.ReadoutText.text = "Searching...";
			if (this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeFrom)
			{
				this.ReadoutText.text = string.Concat(new object[]
				{
					"Searching FROM. Rad ",
					this.mnRad,
					".Found:",
					this.mnFound
				});
			}
			if (this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeTo)
			{
				this.ReadoutText.text = string.Concat(new object[]
				{
					"Searching TO. Rad ",
					this.mnRad,
					".Found:",
					this.mnFound
				});
			}
			if (this.meControllerState == AIMover.eControllerState.eWaitingForAIToFinishTask)
			{
				this.ReadoutText.text = "Path " + this.mbAIPathReady.ToString() + "." + this.meAIState.ToString();
			}
			this.AIText.text = "Path " + this.mbAIPathReady.ToString() + "." + this.meAIState.ToString();
			if (this.meHeldItemType != 0)
			{
				TextMesh aitext = this.AIText;
				aitext.text = aitext.text + "\nCarrying " + TerrainData.mEntries[(int)this.meHeldItemType].Name;
			}
			this.AIText.text = this.mrAIApproxDistToTarget.ToString();
		}
		this.UpdateAI();
	}

	private void SetAIState(AIMover.eAIState lNewState)
	{
		this.meAIState = lNewState;
	}

	/// <summary>
	/// Runs the robot each frame, but only while a path is ready. It steers toward mAINextSquare
	/// and asks for a new waypoint when close. On arrival it carries out the collect or drop-off at
	/// the current hopper.
	/// </summary>
	private void UpdateAI()
	{
		if (!this.mbAIPathReady)
		{
			return;
		}
		this.mrAIStateTimer += Time.deltaTime;
		Vector3 lNextSquare = this.mAINextSquare;
		Vector3 lToNextSquare = lNextSquare - this.ControlledAI.transform.position;
		float lrDistToNext = lToNextSquare.magnitude;
		// If the robot stands exactly on the next square, lrDistToNext is 0 and this gives a NaN direction.
		// The lrDistToNext >= 0.2 guard below stops it from being used for turning.
		lToNextSquare /= lrDistToNext;
		float lrMinMoveDist = 0.2f;
		bool lbArrived = false;
		if (lrDistToNext >= lrMinMoveDist)
		{
			// Forward is blended toward the waypoint direction at a rate of 3 per second rather
			// than snapped. The robot moves forward at 2 units per second only after
			// mrAIStateTimer passes 3 seconds. mrAIStateTimer grows only while a path is ready.
			this.ControlledAI.transform.forward += (lToNextSquare - this.ControlledAI.transform.forward) * Time.deltaTime * 3f;
			if (this.mrAIStateTimer > 3f)
			{
				this.ControlledAI.transform.position += this.ControlledAI.transform.forward * Time.deltaTime * 2f;
				this.mAIPos = this.ControlledAI.transform.position;
			}
		}
		// Within 1.25 units of the waypoint, one of two things happens. If GetBestAISquare marked
		// the path complete, the robot has arrived. Otherwise a new waypoint is requested once;
		// the flag stops repeat requests until LowFrequencyUpdate answers.
		if (lrDistToNext < 1.25f)
		{
			if (this.mbPathComplete)
			{
				lbArrived = true;
			}
			else if (!this.mbAIRequestsNextSquare)
			{
				this.mbAINextSquareSet = false;
				this.mbAIRequestsNextSquare = true;
			}
		}
		// Near the base, the robot keeps creeping at 1 unit per second along the waypoint
		// direction.
		if (this.meAIState == AIMover.eAIState.eReturnToBase && this.mrAIApproxDistToTarget < 2f)
		{
			this.ControlledAI.transform.forward += (this.ControlledAI.transform.forward - this.mWrapper.mGameObjectList[0].transform.forward) * Time.deltaTime;
			this.ControlledAI.transform.position += lToNextSquare * Time.deltaTime * 1f;
			this.mAIPos = this.ControlledAI.transform.position;
		}
		if (this.meControllerState == AIMover.eControllerState.eWaitingForAIToFinishTask)
		{
			if (this.meAIState == AIMover.eAIState.eGoingToCollect)
			{
				if (this.meHeldItemType != 0)
				{
					Debug.LogError("AI is going to collect, but is already holding something - why?");
				}
				if (lbArrived)
				{
					// If the hopper's segment or entity is gone, the FROM coordinate is cleared.
					// LowFrequencyUpdate will then see WaitingOrders and start a new search.
					Segment segment = WorldScript.instance.GetSegment(this.mnFromHopperX, this.mnFromHopperY, this.mnFromHopperZ);
					if (segment == null)
					{
						this.mnFromHopperX = long.MinValue;
						Debug.Log("FROM Hopper no longer exists!");
						this.SetAIState(AIMover.eAIState.eWaitingOrders);
						this.mbAIPathReady = false;
						return;
					}
					StorageHopper storageHopper = (StorageHopper)segment.FetchEntity(eSegmentEntity.StorageHopper, this.mnFromHopperX, this.mnFromHopperY, this.mnFromHopperZ);
					if (storageHopper != null)
					{
						if (storageHopper.mPermissions == StorageHopper.ePermissions.RemoveOnly || storageHopper.mPermissions == StorageHopper.ePermissions.AddAndRemove)
						{
							if (storageHopper.mnStorageUsed > 0)
							{
								this.mrAIWaitTimer = 0f;
								// A successful collect sets WaitingOrders but leaves the path
								// ready. The next LowFrequencyUpdate sees the held item, switches
								// to GoingtoDropOff, and plans a route to the TO hopper.
								this.meHeldItemType = storageHopper.RemoveInventoryItem();
								if (this.meHeldItemType == 0)
								{
									Debug.Log("AI Collected NULL type? Giving up and going back to base!");
									this.SetAIState(AIMover.eAIState.eWaitingOrders);
									this.mbAIPathReady = false;
								}
								else
								{
									this.SetAIState(AIMover.eAIState.eWaitingOrders);
									this.mbHoldingItem = true;
									this.HeldCube.SetActive(true);
									Debug.Log("AI Collected " + TerrainData.mEntries[(int)this.meHeldItemType].Name);
								}
							}
							else
							{
								// mrAIWaitTimer grows by frame time only while the robot stands at
								// an empty hopper. After 90 seconds, the hopper is dropped and a
								// new search follows.
								this.mrAIWaitTimer += Time.deltaTime;
								if (this.mrAIWaitTimer > 90f)
								{
									this.mrAIWaitTimer = 0f;
									Debug.Log("Hopper didn't get resources in 90 seconds. Giving up.");
									this.SetAIState(AIMover.eAIState.eWaitingOrders);
									this.mbAIPathReady = false;
									this.mnFromHopperX = long.MinValue;
								}
							}
						}
						else
						{
							Debug.Log("Hopper no longer valid for removing (Permission set to " + storageHopper.mPermissions + ")");
							this.SetAIState(AIMover.eAIState.eWaitingOrders);
							this.mbAIPathReady = false;
							this.mnFromHopperX = long.MinValue;
						}
					}
					else
					{
						Debug.Log("FROM Hopper no longer exists!");
						this.SetAIState(AIMover.eAIState.eWaitingOrders);
						this.mbAIPathReady = false;
						this.mnFromHopperX = long.MinValue;
					}
				}
			}
			else if (this.meAIState == AIMover.eAIState.eGoingtoDropOff)
			{
				if (this.meHeldItemType == 0)
				{
					Debug.LogError("Robot is somehow carrying NULL item to Storage Hopper?");
				}
				if (lbArrived)
				{
					Segment segment2 = WorldScript.instance.GetSegment(this.mnToHopperX, this.mnToHopperY, this.mnToHopperZ);
					if (segment2 == null)
					{
						this.mnToHopperX = long.MinValue;
						Debug.Log("TO Hopper no longer exists!");
						this.SetAIState(AIMover.eAIState.eWaitingOrders);
						this.mbAIPathReady = false;
						return;
					}
					StorageHopper storageHopper2 = (StorageHopper)segment2.FetchEntity(eSegmentEntity.StorageHopper, this.mnToHopperX, this.mnToHopperY, this.mnToHopperZ);
					if (storageHopper2 != null)
					{
						if (storageHopper2.mPermissions == StorageHopper.ePermissions.AddOnly || storageHopper2.mPermissions == StorageHopper.ePermissions.AddAndRemove)
						{
							if (storageHopper2.mnStorageFree > 0)
							{
								this.mrAIWaitTimer = 0f;
								// After a delivery the held type returns to 0. With the path
								// cleared, the next LowFrequencyUpdate sends the robot to collect
								// again.
								storageHopper2.AddInventoryItem(this.meHeldItemType);
								this.meHeldItemType = 0;
								this.HeldCube.SetActive(false);
								this.SetAIState(AIMover.eAIState.eWaitingOrders);
								this.mbAIPathReady = false;
							}
							else
							{
								this.mrAIWaitTimer += Time.deltaTime;
								if (this.mrAIWaitTimer > 90f)
								{
									this.mrAIWaitTimer = 0f;
									Debug.Log("Hopper didn't get room in 90 seconds. Giving up.");
									this.SetAIState(AIMover.eAIState.eWaitingOrders);
									this.mbAIPathReady = false;
									this.mnToHopperX = long.MinValue;
								}
							}
						}
						else
						{
							Debug.Log("Hopper no longer valid for adding to (Permission set to " + storageHopper2.mPermissions + ")");
							this.SetAIState(AIMover.eAIState.eWaitingOrders);
							this.mbAIPathReady = false;
							this.mnToHopperX = long.MinValue;
						}
					}
					else
					{
						Debug.Log("TO Hopper no longer exists!");
						this.SetAIState(AIMover.eAIState.eWaitingOrders);
						this.mbAIPathReady = false;
						this.mnToHopperX = long.MinValue;
					}
				}
			}
			else if (this.meAIState == AIMover.eAIState.eWaitingOrders && this.mrAIApproxDistToTarget < 0.1f)
			{
				this.mbAIPathReady = false;
			}
		}
	}

	public override void LowFrequencyUpdate()
	{
		// Power is clamped to mrMaxPower before the derived values are computed. For example, a
		// current power of 8 gives a normalised value of 0.25 and a remaining capacity of 24. A
		// current power of 40 is first cut to 32, giving 1 and 0.
		if (this.mrCurrentPower > this.mrMaxPower)
		{
			this.mrCurrentPower = this.mrMaxPower;
		}
		this.mrNormalisedPower = this.mrCurrentPower / this.mrMaxPower;
		this.mrRemainingCapacity = this.mrMaxPower - this.mrCurrentPower;
		this.mrSparePowerCapacity = this.mrMaxPower - this.mrCurrentPower;
		if (this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeFrom || this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeTo)
		{
			// The first low-frequency update in a search state only starts the ping. Each later
			// update runs mnSearchCount single search steps, which is 64 by default. If a find
			// changes the state partway through, the remaining steps continue under the new state.
			if (!this.mbDoingPing)
			{
				this.StartPing();
				Debug.LogWarning("AIM Starting Ping!");
			}
			else
			{
				for (int i = 0; i < this.mnSearchCount; i++)
				{
					this.UpdateSearch();
				}
				if (this.mnSearchCount > 512)
				{
					this.mnSearchCount = 512;
				}
			}
		}
		if (this.meControllerState == AIMover.eControllerState.eWaitingForAIToFinishTask)
		{
			if (this.meAIState == AIMover.eAIState.eWaitingOrders)
			{
				// A missing hopper sends the controller back to searching. If both hoppers are
				// missing, FROM is searched first because it is assigned last. Meanwhile the robot
				// is sent toward mUnityPos.
				if (this.mnToHopperX == long.MinValue || this.mnFromHopperX == long.MinValue)
				{
					if (this.mnToHopperX == long.MinValue)
					{
						this.meControllerState = AIMover.eControllerState.eSearchingForHopperToTakeTo;
						Debug.Log("TO Hopper no longer valid, need to re-search");
					}
					if (this.mnFromHopperX == long.MinValue)
					{
						this.meControllerState = AIMover.eControllerState.eSearchingForHopperToTakeFrom;
						Debug.Log("FROM Hopper no longer valid, need to re-search");
					}
					Debug.Log("AI set to Return to Base whilst we search");
					this.SetAIState(AIMover.eAIState.eReturnToBase);
					this.mbAIPathReady = true;
					this.mAITargetPos = this.mUnityPos;
					this.mbAIRequestsNextSquare = true;
					return;
				}
				// Clearing mbAIPathReady here lets the blocks below assign a target in this same
				// call.
				if (this.meHeldItemType == 0)
				{
					this.SetAIState(AIMover.eAIState.eGoingToCollect);
					this.mbAIPathReady = false;
				}
				else
				{
					this.SetAIState(AIMover.eAIState.eGoingtoDropOff);
					this.mbAIPathReady = false;
				}
			}
			if (this.meAIState == AIMover.eAIState.eGoingToCollect && !this.mbAIPathReady)
			{
				if (this.mnFromHopperX == long.MinValue)
				{
					Debug.LogError("Error, AI was about to be sent to corner of universe - why?");
				}
				// The target is the hopper's Unity position. The distance is set to 999.9 so that
				// the near-target checks in UpdateAI cannot fire before a real distance is
				// computed. Starting the waypoint at mAIPos makes GetBestAISquare search from
				// where the robot is now.
				this.mAITargetPos = WorldScript.instance.mPlayerFrustrum.GetCoordsToUnity(this.mnFromHopperX, this.mnFromHopperY, this.mnFromHopperZ);
				this.mrAIApproxDistToTarget = 999.9f;
				this.mbAIPathReady = true;
				this.mbAIRequestsNextSquare = true;
				this.mAINextSquare = this.mAIPos;
			}
			else if (this.meAIState == AIMover.eAIState.eGoingtoDropOff)
			{
				if (this.meHeldItemType == 0)
				{
					Debug.LogWarning("Cannot assign DropOff to AI with no carried item!");
					this.SetAIState(AIMover.eAIState.eReturnToBase);
				}
				if (!this.mbAIPathReady)
				{
					if (this.mnToHopperX == long.MinValue)
					{
						Debug.LogError("Error, AI was about to be sent to corner of universe - why?");
					}
					this.mAITargetPos = WorldScript.instance.mPlayerFrustrum.GetCoordsToUnity(this.mnToHopperX, this.mnToHopperY, this.mnToHopperZ);
					this.mrAIApproxDistToTarget = 999.9f;
					this.mbAIPathReady = true;
					this.mbAIRequestsNextSquare = true;
					this.mAINextSquare = this.mAIPos;
				}
			}
			// This answers the waypoint request from UpdateAI. Within 1 unit of the target, no new
			// square is chosen and the request stays set.
			if (this.mbAIPathReady && this.mbAIRequestsNextSquare)
			{
				this.mrAIApproxDistToTarget = (this.mAITargetPos - this.mAIPos).magnitude;
				if (this.mrAIApproxDistToTarget <= 1f)
				{
					Debug.Log("AI requesting new square, but, let's be honest, it's pretty much already there!");
				}
				else
				{
					this.mAINextSquare = this.GetBestAISquare();
				}
			}
		}
	}

	/// <summary>
	/// Picks the neighbour of the current waypoint that is closest to the target and passable.
	/// Passable means a cube value of 1 or 505. The candidates are the 26 surrounding cells,
	/// limited to those with a zero x or z offset. That leaves 14 cells, excluding the cell itself.
	/// A cube is only looked up when the candidate beats the best distance so far, so lnBlocked
	/// counts only those blocked candidates.
	/// </summary>
	private Vector3 GetBestAISquare()
	{
		float lrBestSqrDist = float.MaxValue;
		Vector3 lBestSquare = this.mAITargetPos;
		long lnCubeX;
		long lnCubeY;
		long lnCubeZ;
		WorldScript.instance.localPlayerInstance.mPlayerFrustrum.GetCoordsFromUnity(this.mAINextSquare, out lnCubeX, out lnCubeY, out lnCubeZ);
		int lnBlocked = 0;
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				for (int k = -1; k <= 1; k++)
				{
					if (i == 0 || k == 0)
					{
						if (i != 0 || j != 0 || k != 0)
						{
							Vector3 lCandidate = this.mAINextSquare + new Vector3((float)i, (float)j, (float)k);
							Vector3 lToTarget = lCandidate - this.mAITargetPos;
							float sqrMagnitude = lToTarget.sqrMagnitude;
							if (sqrMagnitude < lrBestSqrDist)
							{
								ushort cube = WorldScript.instance.GetCube(lnCubeX + (long)i, lnCubeY + (long)j, lnCubeZ + (long)k);
								if (cube == 1 || cube == 505)
								{
									lrBestSqrDist = sqrMagnitude;
									lBestSquare = lCandidate;
								}
								else
								{
									lnBlocked++;
								}
							}
						}
					}
				}
			}
		}
		// If no candidate is passable, the waypoint stays the same and the request stays set. The
		// search is therefore retried on the next low-frequency update.
		if (lrBestSqrDist == float.MaxValue)
		{
			Debug.Log("AI Mover is stuck. It should whimper for help now!" + lnBlocked + " blocked cubes!");
			return this.mAINextSquare;
		}
		// A chosen square within 1 unit of the target ends the path. For example, from
		// (0.5,0.5,0.5) toward (3.5,0.5,0.5), the best square is (1.5,0.5,0.5) with a squared
		// distance of 4, so the path is not yet complete.
		if (lrBestSqrDist < 1f)
		{
			this.mbPathComplete = true;
		}
		else
		{
			this.mbPathComplete = false;
		}
		this.mbAINextSquareSet = true;
		this.mbAIRequestsNextSquare = false;
		// The value is floored and then moved to the cell centre. For example, 3.7
		// becomes 3.5, and -0.3 becomes -0.5.
		lBestSquare.x = Mathf.Floor(lBestSquare.x);
		lBestSquare.y = Mathf.Floor(lBestSquare.y);
		lBestSquare.z = Mathf.Floor(lBestSquare.z);
		lBestSquare.x += 0.5f;
		lBestSquare.y += 0.5f;
		lBestSquare.z += 0.5f;
		return lBestSquare;
	}

	/// <summary>
	/// Takes one ping step and checks any hit against the current search state. A FROM hopper must
	/// allow removal and hold items. A TO hopper must allow adding, have free space, and differ
	/// from the FROM hopper.
	/// </summary>
	private void UpdateSearch()
	{
		this.UpdatePing();
		if (this.mnSearchHopperX == long.MinValue)
		{
			return;
		}
		StorageHopper storageHopper = (StorageHopper)WorldScript.instance.GetSegment(this.mnSearchHopperX, this.mnSearchHopperY, this.mnSearchHopperZ).FetchEntity(eSegmentEntity.StorageHopper, this.mnSearchHopperX, this.mnSearchHopperY, this.mnSearchHopperZ);
		if (storageHopper == null)
		{
			return;
		}
		if (this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeFrom)
		{
			if (storageHopper.mPermissions == StorageHopper.ePermissions.AddOnly)
			{
				return;
			}
			if (storageHopper.mPermissions == StorageHopper.ePermissions.Locked)
			{
				return;
			}
			if (storageHopper.mnStorageUsed > 0)
			{
				this.mnFromHopperX = this.mnSearchHopperX;
				this.mnFromHopperY = this.mnSearchHopperY;
				this.mnFromHopperZ = this.mnSearchHopperZ;
				// With no TO hopper yet, the ping restarts from radius 0 so that the TO search
				// begins near this entity.
				if (this.mnToHopperX == long.MinValue)
				{
					Debug.Log("Successfully found hopper to take FROM; now searching for TO");
					this.meControllerState = AIMover.eControllerState.eSearchingForHopperToTakeTo;
					this.StartPing();
				}
				else
				{
					Debug.Log("Successfully found hopper to take FROM; already have TO; starting AI to collect");
					this.meControllerState = AIMover.eControllerState.eWaitingForAIToFinishTask;
					this.SetAIState(AIMover.eAIState.eWaitingOrders);
					this.mbDoingPing = false;
				}
			}
		}
		else if (this.meControllerState == AIMover.eControllerState.eSearchingForHopperToTakeTo)
		{
			if (storageHopper.mPermissions == StorageHopper.ePermissions.RemoveOnly)
			{
				return;
			}
			if (storageHopper.mPermissions == StorageHopper.ePermissions.Locked)
			{
				return;
			}
			if (storageHopper.mnStorageFree > 0)
			{
				if (this.mnSearchHopperX == this.mnFromHopperX && this.mnSearchHopperY == this.mnFromHopperY && this.mnSearchHopperZ == this.mnFromHopperZ)
				{
					Debug.Log("Skipping hopper - it's the same as the one we have!");
				}
				else
				{
					this.mnToHopperX = this.mnSearchHopperX;
					this.mnToHopperY = this.mnSearchHopperY;
					this.mnToHopperZ = this.mnSearchHopperZ;
					this.meControllerState = AIMover.eControllerState.eWaitingForAIToFinishTask;
					this.SetAIState(AIMover.eAIState.eWaitingOrders);
					Debug.Log("Successfully found hopper to take TO; starting AI to collect");
					this.mbDoingPing = false;
				}
			}
		}
	}

	/// <summary>
	/// Resets the search cursor to this entity's own cell at radius 0 and clears the found count
	/// and the current hit.
	/// </summary>
	private void StartPing()
	{
		this.mnPingX = 0;
		this.mnPingY = 0;
		this.mnRad = 0;
		this.mbDoingPing = true;
		this.mnFound = 0;
		this.mnSearchHopperX = long.MinValue;
		this.mnSearchHopperY = long.MinValue;
		this.mnSearchHopperZ = long.MinValue;
	}

	/// <summary>
	/// Each call checks one (x, y) pair on the shell where |x|+|y|+|z| equals mnRad. That covers
	/// the cell at +z, plus the one at -z when z is not zero. x runs from -r to r and y from
	/// -(r-|x|) to r-|x|, with each bound limited by maxRadius. Radius 0 checks only the entity's
	/// own cell. Radius 1 takes four calls and covers the six face neighbours. After maxRadius, the
	/// ping starts again at radius 0.
	/// </summary>
	private void UpdatePing()
	{
		if (!this.mbDoingPing)
		{
			return;
		}
		// The hit is cleared at every step, so UpdateSearch sees a hopper only on the step that
		// found it. If both the +z and -z cells hold one, the -z hit is the one kept.
		this.mnSearchHopperX = long.MinValue;
		this.mnSearchHopperY = long.MinValue;
		this.mnSearchHopperZ = long.MinValue;
		this.mnPings++;
		int lnRadius = this.mnRad;
		int lnPingX = this.mnPingX;
		int lnPingY = this.mnPingY;
		bool lbInRange = true;
		int lnAbsPingX = Mathf.Abs(lnPingX);
		int lnYBound = (lnRadius - lnAbsPingX >= this.maxRadius) ? this.maxRadius : (lnRadius - lnAbsPingX);
		int lnXBound = (lnRadius >= this.maxRadius) ? this.maxRadius : lnRadius;
		int lnPingZ = lnRadius - lnAbsPingX - Mathf.Abs(lnPingY);
		if (lnPingZ < -this.maxRadius || lnPingZ > this.maxRadius)
		{
			lbInRange = false;
		}
		if (lbInRange)
		{
			long lnWorldX = this.mnX + (long)lnPingX;
			long lnWorldY = this.mnY + (long)lnPingY;
			long lnWorldZ = this.mnZ + (long)lnPingZ;
			ushort cube = WorldScript.instance.GetCube(lnWorldX, lnWorldY, lnWorldZ);
			bool lbFoundHopper = false;
			// Only a cube value of 505 counts as a find. UpdateSearch then fetches the
			// StorageHopper at that cell.
			if (cube == 505)
			{
				lbFoundHopper = true;
			}
			if (lbFoundHopper)
			{
				this.mnFound++;
				this.mnSearchHopperX = lnWorldX;
				this.mnSearchHopperY = lnWorldY;
				this.mnSearchHopperZ = lnWorldZ;
			}
			if (lnPingZ != 0)
			{
				lnWorldZ = this.mnZ - (long)lnPingZ;
				cube = WorldScript.instance.GetCube(lnWorldX, lnWorldY, lnWorldZ);
				lbFoundHopper = false;
				if (cube == 505)
				{
					lbFoundHopper = true;
				}
				if (lbFoundHopper)
				{
					this.mnFound++;
					this.mnSearchHopperX = lnWorldX;
					this.mnSearchHopperY = lnWorldY;
					this.mnSearchHopperZ = lnWorldZ;
				}
			}
		}
		this.mnPingY++;
		if (this.mnPingY > lnYBound)
		{
			this.mnPingX++;
			if (this.mnPingX > lnXBound)
			{
				this.mnRad++;
				this.mnPingX = -((this.mnRad >= this.maxRadius) ? this.maxRadius : this.mnRad);
				if (this.mnRad > this.maxRadius)
				{
					this.StartPing();
				}
			}
			int lnNewYBound = this.mnRad - Mathf.Abs(this.mnPingX);
			this.mnPingY = -((lnNewYBound >= this.maxRadius) ? this.maxRadius : lnNewYBound);
		}
	}

	/// <summary>
	/// The mover is never saved, so Write and Read store nothing. Hopper choices and any carried
	/// item are not kept.
	/// </summary>
	public override bool ShouldSave()
	{
		return false;
	}

	public override void Write(BinaryWriter writer)
	{
	}

	public override void Read(BinaryReader reader, int entityVersion)
	{
	}
	public float mrCurrentPower;

	public float mrRemainingCapacity;

	public float mrSparePowerCapacity;

	public float mrNormalisedPower;

	/// <summary>
	/// Ceiling for mrCurrentPower in LowFrequencyUpdate.
	/// </summary>
	private float mrMaxPower = 32f;

	private float mrSolarEfficiency = 1.5f;

	private float mrSolarRateScalar = 1f;

	/// <summary>
	/// The child named BuilderMinion, moved by UpdateAI.
	/// </summary>
	private GameObject ControlledAI;

	private GameObject HeldCube;

	private TextMesh ReadoutText;

	private TextMesh AIText;

	private Light ToLight;

	private Light FromLight;

	private AIMover.eControllerState meControllerState;

	/// <summary>
	/// The model's position, used as the return-to-base target.
	/// </summary>
	private Vector3 mUnityPos;

	/// <summary>
	/// The robot's last position, updated as it moves and used to seed the path search.
	/// </summary>
	private Vector3 mAIPos;

	/// <summary>
	/// The current waypoint, always at the centre of a cell once chosen.
	/// </summary>
	private Vector3 mAINextSquare;

	private Vector3 mAITargetPos;

	private AIMover.eAIState meAIState;

	/// <summary>
	/// Gates UpdateAI. It is set when a target is assigned and cleared to force replanning or to
	/// stop.
	/// </summary>
	private bool mbAIPathReady;

	private float mrAIStateTimer;

	/// <summary>
	/// Seconds spent waiting at a hopper that is empty or full, with a limit of 90.
	/// </summary>
	private float mrAIWaitTimer;

	private bool mbHoldingItem;

	/// <summary>
	/// A type of 0 means nothing is carried. A nonzero value indexes TerrainData.mEntries.
	/// </summary>
	private ushort meHeldItemType;

	/// <summary>
	/// Set when the chosen waypoint lies within 1 unit of the target.
	/// </summary>
	private bool mbPathComplete;

	private bool mbLinkedToGO;

	/// <summary>
	/// Frame counter that drives the light blinking and the text refresh.
	/// </summary>
	private int mnUnityUpdates;

	private float mrAIApproxDistToTarget;

	/// <summary>
	/// Set by UpdateAI and planning, and cleared when GetBestAISquare picks a square.
	/// </summary>
	private bool mbAIRequestsNextSquare;

	private bool mbAINextSquareSet;

	private float mrReadoutTick;

	private int mnPings;

	private bool mbDoingPing;

	private int mnPingX;

	private int mnPingY;

	private int mnRad;

	private int maxx;

	private int maxy;

	/// <summary>
	/// Number of ping steps per low-frequency update. It is clamped to 512.
	/// </summary>
	public int mnSearchCount = 64;

	/// <summary>
	/// Limit for the ping radius and for each per-axis offset.
	/// </summary>
	private int maxRadius = 64;

	private int mnMaxFind = 64;

	private int mnFound;

	/// <summary>
	/// Position of the latest ping hit, or long.MinValue when the last step found nothing.
	/// </summary>
	private long mnSearchHopperX;

	private long mnSearchHopperY;

	private long mnSearchHopperZ;

	/// <summary>
	/// The hopper to collect from. Only X is checked against long.MinValue.
	/// </summary>
	private long mnFromHopperX;

	private long mnFromHopperY;

	private long mnFromHopperZ;

	/// <summary>
	/// The hopper to deliver to. Only X is checked against long.MinValue.
	/// </summary>
	private long mnToHopperX;

	private long mnToHopperY;

	private long mnToHopperZ;

	/// <summary>
	/// Controller phases: find a source, find a destination, then let the robot work.
	/// </summary>
	private enum eControllerState
	{
		eSearchingForHopperToTakeFrom,
		eSearchingForHopperToTakeTo,
		eWaitingForAIToFinishTask
	}

	/// <summary>
	/// The robot's task. WaitingOrders is the point where LowFrequencyUpdate assigns the next task.
	/// </summary>
	private enum eAIState
	{
		eWaitingOrders,
		eGoingToCollect,
		eGoingtoDropOff,
		eReturnToBase
	}
}
