/*
 * Moves a unit along a polyline of path points, each paired with a graph node id, advancing a
 * distance along the path each tick and steering toward a point targetOffset further ahead. The
 * constructor precomputes segment lengths and directions, and GetPathPointAndNode maps a distance
 * back to a point and segment index. Crossing into new node ids charges AP per distinct node and
 * tells combat which node was entered. Dead bodies found on the path in OnStart are buried in
 * order, with movement paused until each bury finishes; Interrupt cuts the path at the next point.
 */
using System;
using UnityEngine;

public class IgAiTaskFollowPath : IgAiTask
{
	/// <summary>
	/// distance is the path length to the point before node; node is a path point index.
	/// </summary>
	private struct DeadUnitOnPath
	{
		public float distance;

		public IgUnit unit;

		public int node;
	}

	private Vector3[] pathPoints;

	private float pathLength;

	private int[] nodeIds;

	private int currentNodeIndex;

	private int stepsCount;

	private float[] segmentsLen;

	private Vector3[] segmentsDir;

	private float targetPathPosition;

	private float targetOffset;

	private Vector3[] debugPath;

	private bool dontSpendAP;

	private bool dontInterrupt;

	private bool skipDropObjects;

	/// <summary>
	/// -1 means running has not started, a positive value counts down a 0.1 s spin-up, and 0 means
	/// moving.
	/// </summary>
	private float startRunDelay = -1f;

	private IgAiTaskFollowPath.DeadUnitOnPath[] deadUnits = new IgAiTaskFollowPath.DeadUnitOnPath[0];

	/// <summary>
	/// deadUnitIdx is the body now being buried, and nextDeadUnitIdx is the next one to reach; -1
	/// means none.
	/// </summary>
	private int deadUnitIdx = -1;

	private int nextDeadUnitIdx = -1;

	public IgAiTaskFollowPath(IgUnit unit, Vector3[] pathPoints, int[] nodeIds, float offset, bool dontSpendAP, bool dontInterrupt, bool skipDropObjects) : base(unit)
	{
		this.pathPoints = pathPoints;
		this.pathLength = 0f;
		this.nodeIds = nodeIds;
		this.dontSpendAP = dontSpendAP;
		this.dontInterrupt = dontInterrupt;
		this.skipDropObjects = skipDropObjects;
		// N points give N-1 segments. For example, (0,0,0), (3,0,0) and (3,0,4) give lengths 3 and
		// 4 and a pathLength of 7.
		int num = pathPoints.Length - 1;
		this.segmentsLen = new float[num];
		this.segmentsDir = new Vector3[num];
		for (int i = 0; i < pathPoints.Length - 1; i++)
		{
			this.segmentsDir[i] = pathPoints[i + 1] - pathPoints[i];
			this.segmentsLen[i] = this.segmentsDir[i].magnitude;
			this.segmentsDir[i].Normalize();
			this.pathLength += this.segmentsLen[i];
		}
		this.targetPathPosition = 0f;
		this.targetOffset = offset;
	}

	public override void OnExecute(float dt)
	{
		base.OnExecute(dt);
		dt *= IgSingletonClassic<IgGameOptions>.instance.runSpeed;
		if (this.pathPoints.Length == 0)
		{
			base.ChangeState(IgTask.State.Finished);
		}
		Vector3 vector = this.pathPoints[this.pathPoints.Length - 1];
		float num = Vector3.Distance(vector, this.unit.position);
		// Within 0.05 of the last point, the unit snaps onto it and the task finishes.
		if (num < 0.05f)
		{
			this.unit.SetupPosition(vector);
			base.ChangeState(IgTask.State.Finished);
			return;
		}
		Vector3 vector3;
		int num2;
		float num3;
		// Normal movement advances moveSpeed × dt and clamps to the path end; turbo mode jumps to
		// the next point.
		if (!this.unit.turboMode)
		{
			num3 = Mathf.Min(this.pathLength, this.targetPathPosition + this.unit.moveSpeed * dt);
			this.GetPathPointAndNode(num3, out vector3, out num2);
		}
		else
		{
			num2 = Mathf.Min(this.currentNodeIndex + 1, this.pathPoints.Length - 1);
			vector3 = this.pathPoints[num2];
			num3 = this.PathLengthToNode(num2);
		}
		if (this.nextDeadUnitIdx != -1 && this.nextDeadUnitIdx < this.deadUnits.Length && this.nextDeadUnitIdx != this.deadUnitIdx)
		{
			IgAiTaskFollowPath.DeadUnitOnPath deadUnitOnPath = this.deadUnits[this.nextDeadUnitIdx];
			int node = deadUnitOnPath.node;
			if (!this.unit.turboMode)
			{
				// Burial triggers halfway between points node-2 and node-1. With lengths 3 and 4
				// and node 2, that is halfway between 0 and 3, so at 1.5.
				float num4 = Mathf.Lerp(this.PathLengthToNode(node - 1), this.PathLengthToNode(node - 2), 0.5f);
				if (num3 >= num4)
				{
					this.deadUnitIdx = this.nextDeadUnitIdx;
					deadUnitOnPath.unit.BuryDeadBody(this.unit);
					// If the bury action is running, the mover goes idle and the spin-up restarts
					// once it may move on.
					if (!deadUnitOnPath.unit.IsIdling())
					{
						this.unit.animator.SwitchToIdle();
						this.startRunDelay = -1f;
					}
				}
			}
			else
			{
				this.deadUnitIdx = this.nextDeadUnitIdx;
				deadUnitOnPath.unit.BuryDeadBody(this.unit);
			}
		}
		// The mover waits here without moving until the body's bury action idles; then it moves on
		// to the next body.
		if (this.deadUnitIdx != -1)
		{
			IgUnit unit = this.deadUnits[this.deadUnitIdx].unit;
			if (unit == this.unit || unit.IsIdling())
			{
				this.nextDeadUnitIdx = this.deadUnitIdx + 1;
				this.deadUnitIdx = -1;
			}
			else
			{
				return;
			}
		}
		if (this.startRunDelay < 0f && !this.unit.turboMode)
		{
			this.unit.animator.SwitchToRun();
			this.startRunDelay = 0.1f;
		}
		if (this.startRunDelay > 0f && !this.unit.turboMode)
		{
			this.startRunDelay -= dt;
			if (this.startRunDelay > 0f)
			{
				return;
			}
			this.startRunDelay = 0f;
		}
		this.targetPathPosition = num3;
		// For example, nodeIds [5,5,7,7,9] from index 0 to 2 counts one distinct node (7) and
		// enters node 7.
		if (num2 > this.currentNodeIndex)
		{
			int num5 = this.CountDifferentNodes(this.currentNodeIndex + 1, num2 + 1);
			this.stepsCount += num5;
			this.ChangeMoveAP(num5, this.GetTimeToNextNode(this.currentNodeIndex + 1));
			int num6 = this.currentNodeIndex;
			this.currentNodeIndex = num2;
			if (this.currentNodeIndex + 1 < this.nodeIds.Length)
			{
				int num7 = this.nodeIds[num6 + 1];
				int num8 = this.nodeIds[this.currentNodeIndex + 1];
				if (num8 != num7)
				{
					this.OnNodeEnter(num8);
				}
			}
		}
		Vector3 point;
		int nodeIndex;
		// Steering aims at a look-ahead point, while speed is still capped at moveSpeed × dt.
		this.GetPathPointAndNode(this.targetPathPosition + this.targetOffset, out point, out nodeIndex);
		Vector3 vector4 = point - this.unit.position;
		if (vector4.sqrMagnitude > 0.001f)
		{
			float num9 = IgMath.DirectionToYaw(vector4);
			float val = IgMath.AngleDiff(this.unit.angle, num9);
			if (!this.unit.turboMode)
			{
				if (Mathf.Abs(val) < 0.05f)
				{
					this.unit.angle = num9;
				}
				else
				{
					this.unit.angle += Mathf.Sign(val) * Mathf.Min(Mathf.Abs(val), this.unit.parms.rotationSpeed * dt);
				}
				float a = vector4.magnitude;
				this.unit.MoveUnit(this.unit.position + vector4.normalized * Mathf.Min(a, this.unit.moveSpeed * dt));
			}
			else
			{
				this.unit.angle = num9;
				this.unit.MoveUnit(vector3);
			}
		}
	}

	/// <summary>
	/// Counts the id changes walking from nodeIndex1 up to nodeIndex2, stopping at the end of
	/// nodeIds.
	/// </summary>
	private int CountDifferentNodes(int nodeIndex1, int nodeIndex2)
	{
		int num = this.nodeIds[nodeIndex1];
		int num2 = 0;
		for (int i = nodeIndex1 + 1; i <= nodeIndex2 && i < this.nodeIds.Length; i++)
		{
			if (this.nodeIds[i] != num)
			{
				num = this.nodeIds[i];
				num2++;
			}
		}
		return num2;
	}

	/// <summary>
	/// The cost is steps × moveCost; period paces the AP change over the time to the next node.
	/// </summary>
	private void ChangeMoveAP(int steps, float period)
	{
		if (this.dontSpendAP)
		{
			return;
		}
		int num = steps * this.unit.moveCost;
		if (num != 0)
		{
			IgSingletonMonoBehaviour<IgCombat>.instance.ChangeAp(this.unit, -num, false, period, 0f);
		}
	}

	/// <summary>
	/// Bodies are collected for points 1 to N-1 in path order, so deadUnits is sorted by distance.
	/// </summary>
	public override void OnStart()
	{
		IgSingletonMonoBehaviour<IgCombat>.instance.OnPathStart(this.unit, this.skipDropObjects);
		float num = 0f;
		for (int i = 0; i < this.pathPoints.Length - 1; i++)
		{
			this.AddDeadUnits(i + 1, num);
			num += this.segmentsLen[i];
		}
		if (this.deadUnits.Length > 0)
		{
			this.nextDeadUnitIdx = 0;
		}
	}

	public override void OnFinish()
	{
		this.unit.animator.SwitchToIdle();
		IgSingletonMonoBehaviour<IgCombat>.instance.OnPathGoalReach(this.unit, this.stepsCount, false);
	}

	public override void OnCancel()
	{
		this.unit.animator.SwitchToIdle();
	}

	/// <summary>
	/// Subtracts segment lengths until the remainder fits. With lengths 3 and 4, f = 5 lands in
	/// segment 1 with 2 left over, giving (3,0,2). Out-of-range values return the first or last
	/// point.
	/// </summary>
	private int GetPathPointAndNode(float f, out Vector3 point, out int nodeIndex)
	{
		if (f <= 0f)
		{
			point = this.pathPoints[0];
			nodeIndex = 0;
			return 0;
		}
		if (f >= this.pathLength)
		{
			point = this.pathPoints[this.pathPoints.Length - 1];
			nodeIndex = this.pathPoints.Length - 1;
			return this.pathPoints.Length - 1;
		}
		float num = f;
		int num2 = 0;
		for (num2 = 0; num2 < this.pathPoints.Length - 1; num2++)
		{
			if (num > this.segmentsLen[num2])
			{
				num -= this.segmentsLen[num2];
				continue;
			}
			break;
		}
		point = this.pathPoints[num2] + num * this.segmentsDir[num2];
		nodeIndex = num2;
		return num2;
	}

	/// <summary>
	/// Returns segment length / (moveSpeed × runSpeed); for example, 3 / (2 × 1.5) = 1. It returns
	/// 0 for an out-of-range index or a speed ≤ 0.01.
	/// </summary>
	private float GetTimeToNextNode(int nodeId)
	{
		if (nodeId < 0 || nodeId >= this.segmentsLen.Length)
		{
			return 0f;
		}
		float num = this.segmentsLen[nodeId];
		float num2 = this.unit.moveSpeed * IgSingletonClassic<IgGameOptions>.instance.runSpeed;
		if (num2 <= 0.01f)
		{
			return 0f;
		}
		return num / num2;
	}

	/// <summary>
	/// Returns the first later index whose node id differs from the current one, or -1.
	/// </summary>
	private int FindNextDifferentNodePoint(int currentIndex)
	{
		for (int i = currentIndex + 1; i < this.nodeIds.Length; i++)
		{
			if (this.nodeIds[i] != this.nodeIds[currentIndex])
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Keeps points up to currentNodeIndex + 1 and moves the last one onto its graph node position.
	/// It then rebuilds that segment, trims nodeIds and bodies beyond the new end, and recomputes
	/// pathLength. It does nothing when the cut would not shorten the path.
	/// </summary>
	public void Interrupt()
	{
		int num = this.currentNodeIndex + 1;
		if (num != -1 && num < this.pathPoints.Length - 1)
		{
			Array.Resize(ref this.pathPoints, num + 1);
			Array.Resize(ref this.segmentsLen, num);
			Array.Resize(ref this.segmentsDir, num);
			if (num > 0)
			{
				this.pathPoints[num] = IgSingletonMonoBehaviour<IgGame>.instance.graph.GetNodePosition(this.nodeIds[num]);
				this.segmentsDir[num - 1] = this.pathPoints[num] - this.pathPoints[num - 1];
				this.segmentsLen[num - 1] = this.segmentsDir[num - 1].magnitude;
				this.segmentsDir[num - 1].Normalize();
				Array.Resize(ref this.nodeIds, num + 1);
				int i = 0;
				for (; i < this.deadUnits.Length && this.deadUnits[i].node <= num + 1; i++)
				{
				}
				Array.Resize(ref this.deadUnits, i);
			}
			this.pathLength = 0f;
			for (int j = 0; j < this.pathPoints.Length - 1; j++)
			{
				this.pathLength += this.segmentsLen[j];
			}
		}
	}

	private void OnNodeEnter(int node)
	{
		IgSingletonMonoBehaviour<IgCombat>.instance.OnPathNodeEnter(node, this.unit, this.skipDropObjects);
	}

	/// <summary>
	/// Adds every dead unit on the node's cell that still needs burial.
	/// </summary>
	private void AddDeadUnits(int node, float distance)
	{
		IgCoord coord = IgSingletonMonoBehaviour<IgGame>.i.graph[this.nodeIds[node]].coord;
		IgAiTaskFollowPath.DeadUnitOnPath deadUnitOnPath = default(IgAiTaskFollowPath.DeadUnitOnPath);
		foreach (IgUnit igUnit in IgUnit.units)
		{
			if (igUnit.coord != coord)
			{
				continue;
			}
			if (igUnit.alive)
			{
				continue;
			}
			if (!igUnit.isBuryNeed)
			{
				continue;
			}
			deadUnitOnPath.distance = distance;
			deadUnitOnPath.unit = igUnit;
			deadUnitOnPath.node = node;
			IgUtils.ArrayAppend(ref this.deadUnits, deadUnitOnPath);
		}
	}

	/// <summary>
	/// Sums the first node segment lengths; node ≤ 0 gives 0.
	/// </summary>
	private float PathLengthToNode(int node)
	{
		float num = 0f;
		for (int i = 0; i < node && i < this.segmentsLen.Length; i++)
		{
			num += this.segmentsLen[i];
		}
		return num;
	}

	/// <summary>
	/// Buries each body at or before distance unless it is already buried and idling.
	/// </summary>
	private void BuryDeadUnits(float distance)
	{
		float num = distance;
		IgAiTaskFollowPath.DeadUnitOnPath[] array = this.deadUnits;
		for (int i = 0; i < array.Length; i++)
		{
			IgAiTaskFollowPath.DeadUnitOnPath deadUnitOnPath = array[i];
			if (deadUnitOnPath.distance <= num && (!deadUnitOnPath.unit.isBuried || !deadUnitOnPath.unit.IsIdling()))
			{
				deadUnitOnPath.unit.BuryDeadBody(this.unit);
			}
		}
	}

	public bool CanInterrupt()
	{
		return !this.dontInterrupt;
	}
}
