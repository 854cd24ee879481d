using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Brain of a builder minion or the pet. Takes one MinionOrder at a time from MobManager.maOrders,
/// heads for the order's cube and builds it through WorldScript once within reach and powered; with
/// no order it heads back to MobManager.mThronePos. mPos is moved toward the target (build bots
/// take it as their position) and mVecToTarg is the unit heading (the pet steers by it).
/// </summary>
public class MinionBrainScript
{
	public enum eJob
	{
		eIdle,
		eBuilder
	}

	public enum eGoal
	{
		eReturnToThrone,
		eBuildBlock
	}

	public enum eTask
	{
		eWaiting,
		eMoving,
		eWaitingForPower,
		eBuilding
	}

	public eJob meJob;
	public eGoal meGoal;
	public eTask meTask;

	public Vector3 mPos;
	public Vector3 mVecToTarg;

	/// <summary>
	/// True while an order is held.
	/// </summary>
	public bool mbBusy;

	MinionPowerScript mPower;
	MinionOrder mOrder;

	const float mrSpeed = 5.0f;
	const float mrReach = 2.0f;
	const float mrPowerPerBlock = 1.0f;

	public MinionBrainScript(MinionPowerScript lPower)
	{
		mPower = lPower;

		// MobManager never creates the queue its Build fills; the brains that work it do.
		if (MobManager.instance != null && MobManager.instance.maOrders == null)
		{
			MobManager.instance.maOrders = new Queue<MinionOrder>();
		}
	}

	public void Update(Vector3 lPos, float lrTimeStep)
	{
		mPos = lPos;

		MobManager lMobs = MobManager.instance;

		if (lMobs == null)
		{
			return;
		}

		if (!mbBusy && lMobs.maOrders != null && lMobs.maOrders.Count > 0)
		{
			mOrder = lMobs.maOrders.Dequeue();
			mbBusy = true;
			meJob = eJob.eBuilder;
			meGoal = eGoal.eBuildBlock;
		}

		Vector3 lTarget = lMobs.mThronePos;

		if (mbBusy)
		{
			lTarget = WorldScript.instance.mPlayerFrustrum.GetCoordsToUnity(mOrder.mnX, mOrder.mnY, mOrder.mnZ) + new Vector3(0.5f, 0.5f, 0.5f);
		}

		Vector3 lToTarget = lTarget - mPos;
		float lrDistance = lToTarget.magnitude;

		mVecToTarg = Vector3.zero;
		if (lrDistance > 0.0f)
		{
			mVecToTarg = lToTarget / lrDistance;
		}

		if (lrDistance > mrReach)
		{
			meTask = eTask.eMoving;
			mPos += mVecToTarg * Mathf.Min(mrSpeed * lrTimeStep, lrDistance - mrReach);
			return;
		}

		if (!mbBusy)
		{
			meTask = eTask.eWaiting;
			return;
		}

		if (!mPower.UsePower(mrPowerPerBlock))
		{
			meTask = eTask.eWaitingForPower;
			return;
		}

		meTask = eTask.eBuilding;
		WorldScript.instance.Build(mOrder.mnX, mOrder.mnY, mOrder.mnZ, (ushort)mOrder.meType, 0);

		mbBusy = false;
		meJob = eJob.eIdle;
		meGoal = eGoal.eReturnToThrone;
	}
}
