/*
 * Moves a unit in a straight line from its position to a fixed destination, at moveSpeed scaled by
 * the game's runSpeed, after a short run-animation delay. OnStart collects, through GetRunNodes,
 * the graph nodes inside a corridor of radius runzone around the segment, ordered by distance
 * along it. As the unit advances, UpdateRunZone marks these nodes one per call, and ProcessNode
 * buries dead units there and reports each node to IgCombat. The task finishes once the segment is
 * covered and the last node is marked.
 */
using System;
using UnityEngine;
using ProtoBuf;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia;

public class IgAiTaskSpecialMove : IgAiTask
{
	private const float maxWallBoomFXAngle = 45f;
	#region Fields (28) 

	[DoNotSerialize]
	private ParticleSystem[] runsParts;

	/// <summary>
	/// -1 means the run animation has not started, a positive value is the remaining start delay in
	/// scaled seconds, and 0 means running.
	/// </summary>
	private float _startRunDelay = -1f;
	/// <summary>
	/// Distance travelled so far along the start-to-destination line.
	/// </summary>
	private float offset;
	private Vector3 startPoint;
	private Vector3 destinationPoint;
	private float runzone;

	private RunNode[] runNodes;

	/// <summary>
	/// Index into runNodes of the node to be processed next; CheckPosition reports this node's
	/// coord.
	/// </summary>
	private int lastCheck;

	#endregion Fields 

	#region Structs (1) 

	public struct RunNode
	{
		#region Fields (3) 

		public int nodeIndex;
		public bool check;
		/// <summary>
		/// Projected distance along the run direction, possibly nudged so that consecutive entries
		/// differ by at least 0.05.
		/// </summary>
		public float t;

		#endregion Fields 
	}

	#endregion Structs 

	#region Constructors (1) 

	public IgAiTaskSpecialMove(IgUnit unit, Vector3 destination, float _runzone)
		: base(unit)
	{
		this.destinationPoint = destination;
		this.runzone = _runzone;
	}

	#endregion Constructors 

	#region Methods (11) 

	// Public Methods (7) 

	public override void OnExecute(float dt)
	{
		base.OnExecute(dt);
		dt *= IgSingletonClassic<IgGameOptions>.instance.runSpeed;

		// Turbo mode places the unit at the destination at once, without processing any run nodes.
		if (this.unit.turboMode)
		{
			this.unit.SetupPosition(this.destinationPoint);
			ChangeState(State.Finished);
			this.unit.CheckPosition = null;
			return;
		}

		// The 0.1 delay is already reduced by dt in this same call, so movement begins after about
		// 0.1 scaled seconds.
		if (_startRunDelay < 0f)
		{
			unit.animator.SwitchToRun();
			_startRunDelay = 0.1f;
		}

		if (_startRunDelay > 0f)
		{
			_startRunDelay -= dt;

			if (_startRunDelay > 0f)
			{
				return;
			}

			_startRunDelay = 0f;
		}

		this.offset += unit.moveSpeed * dt;
		var local = destinationPoint - startPoint;

		if (offset > local.magnitude)
		{
			// Past the end, the unit no longer moves, but UpdateRunZone receives a point beyond
			// the destination, so the remaining nodes are still marked one per call until the last
			// one is checked.
			if (runNodes == null || runNodes.Length == 0 || runNodes[runNodes.Length - 1].check)
			{
				this.unit.SetupPosition(this.destinationPoint);
				ChangeState(State.Finished);
				this.unit.CheckPosition = null;
			}
			else
			{
				UpdateRunZone(startPoint + local.normalized * offset);
			}
		}
		else
		{
			this.unit.SetupPosition(this.startPoint + local.normalized * this.offset);
			UpdateRunZone(this.unit.position);
		}
	}

	public override void OnStart()
	{
		// startPoint must be set before SetRunZone, because the run nodes are built from it.
		startPoint = unit.position;
		offset = 0;
		IgSingletonMonoBehaviour<IgCombat>.instance.OnPathStart(unit, false);
		SetRunZone();
		PlayRunFX();
		unit.CheckPosition = CheckPosition;
	}
	
	public override void OnFinish()
	{
		PlayWallBoomFX();
		unit.animator.SwitchToIdle();
		IgSingletonMonoBehaviour<IgCombat>.instance.OnPathGoalReach(unit, 0, true);
		StopRunFX();
	}
	
	public override void OnCancel()
	{
		unit.animator.SwitchToIdle();
		StopRunFX();
		unit.CheckPosition = null;
	}
	
	public override void OnDrawGizmos()
	{
		if (runNodes == null || runNodes.Length == 0)
		{
			return;
		}
		
		Vector3[] array = null;
		
		for (int i = 0; i < runNodes.Length; i++)
		{
			IgUtils.ArrayAppend(ref array, IgSingletonMonoBehaviour<IgGame>.instance.graph.GetNodePosition(runNodes[i].nodeIndex));
		}
		
		IgDebugDraw.PolyLine(array, Color.red);
	}
	
	// Private Methods (4) 

	private void SetRunZone()
	{
		runNodes = GetRunNodes(startPoint, destinationPoint, runzone);
	}

	/// <summary>
	/// Projects each graph node onto the segment a→b in 2D, where t is the signed distance along
	/// it. Nodes with t outside [-0.1, length + 0.1], or farther than r from the line, are dropped.
	/// Returns an empty array rather than null when no node qualifies.
	/// </summary>
	public static RunNode[] GetRunNodes(Vector3 a, Vector3 b, float r)
	{
		var direction = IgUtils.To2D(b - a);
		var length = direction.magnitude;
		direction.Normalize();

		var nodeCount = IgSingletonMonoBehaviour<IgGame>.instance.graph.nodeCount;
		RunNode[] nodes = null;

		for (int nodeIndex = 0; nodeIndex < nodeCount; nodeIndex++)
		{
			var delta = IgUtils.To2D(IgSingletonMonoBehaviour<IgGame>.instance.graph[nodeIndex].position - a);
			var t = Vector2.Dot(delta, direction);

			if (t < -0.1f || t > length + 0.1f)
			{
				continue;
			}

			if (Vector2.SqrMagnitude(delta - t * direction) > r * r)
			{
				continue;
			}

			var runNode = new RunNode();
			runNode.nodeIndex = nodeIndex;
			runNode.check = false;
			runNode.t = t;
			IgUtils.ArrayAppend(ref nodes, runNode);
		}
		
		if (nodes == null)
		{
			return new RunNode[0];
		}

		Array.Sort(nodes, (x, y) => x.t < y.t ? -1 : 1);
		
		// Spreads out nodes closer than 0.05: t = 1.00, 1.02, 1.50 becomes 1.00, 1.07, 1.50, the
		// shift carrying forward only while it would overtake the next entry.
		for (int i = 0; i < nodes.Length - 1; i++)
		{
			if (nodes[i + 1].t - nodes[i].t >= 0.05f)
			{
				continue;
			}
			
			for (int j = i + 1; j < nodes.Length; j++)
			{
				nodes[j].t += 0.05f;
				if (j < nodes.Length - 1)
				{
					if (nodes[j].t < nodes[j + 1].t)
					{
						break;
					}
				}
			}
		}
		
		return nodes;
	}

	private void UpdateRunZone(Vector3 pos)
	{
		if (runNodes == null || runNodes.Length == 0)
		{
			return;
		}
		// progresOld is pos projected onto the run direction.
		var deltaOld = IgUtils.To2D(pos - startPoint);
		var localDestination = IgUtils.To2D(destinationPoint - startPoint).normalized;
		var progresOld = Vector2.Dot(deltaOld, localDestination);
		
		// The node at lastCheck is processed once the next node's t is less than 0.05 ahead of
		// progress; a final node is processed on the call after lastCheck reaches it. For t = 0.5,
		// 1.2 and progress 1.16, node 0 is processed and lastCheck becomes 1, and the next call
		// processes node 1.
		if ((lastCheck + 1 == runNodes.Length && !runNodes[lastCheck].check) || (lastCheck + 1 < runNodes.Length && runNodes[lastCheck + 1].t < (progresOld + 0.05f)))
		{
			runNodes[lastCheck].check = true;
			ProcessNode(runNodes[lastCheck].nodeIndex);
			
			if (lastCheck + 1 < runNodes.Length)
				lastCheck++;
		}
	}

	/// <summary>
	/// Falls back to the grid cell under the unit when there are no run nodes.
	/// </summary>
	private IgCoord CheckPosition()
	{
		if (runNodes == null || runNodes.Length == 0)
		{
			return new IgCoord(IgSingletonMonoBehaviour<IgGrid>.instance.RemapToCellId(unit.position));
		}

		return IgSingletonMonoBehaviour<IgGame>.i.graph[runNodes[lastCheck].nodeIndex].coord;
	}

	/// <summary>
	/// Ends the run early, but only while executing with run nodes, by processing the current node
	/// and placing the unit on it.
	/// </summary>
	public void Interrupt()
	{
		if (runNodes == null || runNodes.Length == 0)
		{
			return;
		}

		if (this.state != State.Executing)
		{
			return;
		}

		ProcessNode(runNodes[lastCheck].nodeIndex);
		unit.SetupPosition(IgSingletonMonoBehaviour<IgGame>.instance.graph.GetNodePosition(runNodes[lastCheck].nodeIndex));
		ChangeState(State.Finished);
		unit.CheckPosition = null;
	}

	/// <summary>
	/// Picks, among the four sides with a fence whose surface is not None, the side whose direction
	/// has the largest dot product with the run direction.
	/// </summary>
	private void PlayWallBoomFX()
	{
		if (unit.destinationPoints == null)
		{
			return;
		}

		var direction = IgUtils.To2D(destinationPoint - startPoint).normalized;
		var maxCos = -2f;
		IgGrid.Fence fence = null;
		
		for (var sideInt = 0; sideInt < 4; sideInt++)
		{
			var side = (IgSide)sideInt;
			var checkCoord = unit.coord.NeighbourCoord(side);
			var dir = IgSideDesc.Get(side).direction2D;
			var cos = Vector2.Dot(direction, dir);
			
			if (cos <= maxCos)
			{
				continue;
			}

			var fenceData = IgSingletonMonoBehaviour<IgGrid>.instance.FindFenceData(unit.coord, checkCoord);
			if (fenceData == null)
			{
				continue;
			}

			if (fenceData.surface == IgGrid.Fence.Surface.None)
			{
				continue;
			}

			maxCos = cos;
			fence = fenceData;
		}

		// maxCos starts at -2, so when no fence is found it stays below this threshold and fence
		// is never used while null.
		if (maxCos < Mathf.Cos(maxWallBoomFXAngle))
		{
			return;
		}

		string fx;
		fx = fence.surface != IgGrid.Fence.Surface.Metal ? "FX_Single_Hit" : "FX_Single_Hit_metall";
		unit.resources.PlayParticlesImpl(fx, 1);
		IgAudioSourceControl.PlayAudioSource(this.unit.gameObject.transform, fence.surface != IgGrid.Fence.Surface.Metal ? "Single_Hit_Wood_sound" : "Single_Hit_Metal_sound", false);

		unit.resources.ExplosionFXImpl("fx_explosion_hit");

		// Queues a 1.5 second wait after the hit.
		unit.taskQueue.AddTask(new IgAiTaskWait(unit, 1.5f));
	}

	private void PlayRunFX()
	{
		this.runsParts = unit.resources.PlayParticlesImpl("FX_Run",1);
	}
	
	private void StopRunFX()
	{
		IgUnitResources.StopParticlesImpl(runsParts);
	}

	/// <summary>
	/// Buries each dead, unburied unit other than this one on the node's coord, then reports the
	/// node entry to IgCombat.
	/// </summary>
	private void ProcessNode(int node)
	{
		var coord = IgSingletonMonoBehaviour<IgGame>.i.graph[node].coord;

		foreach (var u in IgUnit.units)
		{
			if (u.coord != coord)
			{
				continue;
			}
			
			if (u.alive)
			{
				continue;
			}
			
			if (u.isBuried)
			{
				continue;
			}
			
			if (u == this.unit)
			{
				continue;
			}
			
			u.BuryDeadBody(this.unit);
		}
		
		IgSingletonMonoBehaviour<IgCombat>.instance.OnPathNodeEnter(node, this.unit, false);
	}

	#endregion Methods 
}
