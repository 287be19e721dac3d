/*
 * Makes a panicking unit flee. Each call walks the pathfinding graph node by node away from the
 * nearest known target, or from a random nearby point when no target is known, and moves toward
 * the node where the walk ends. A serialized list of recently visited nodes keeps the walk from
 * stepping back onto them across calls.
 */
using System.Linq;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class Panic : AbstractBehaviour, IServiceCreator
    {
        public override BehaviourType BehaviourType { get { return BehaviourType.Panic; } }
        const int RandomVectorLen = 5;
        const int MaxPathToExclude = 10;

        [Serialize]
        System.Collections.Generic.List<int> _excluded = new System.Collections.Generic.List<int>();

        public override IAiAction SelectAction()
        {
			Logger.Log("Unit #"+UnitAi.Unit.Id+" is in panic state");
            
            var unit = UnitAi.Unit;
            if (unit.Ap < unit.MoveCost)
            {
                return null;
            }

            // The step budget is the number of whole moves the AP pays for; e.g. 7 AP at cost 2
            // gives 3 steps.
            return MoveToEscapeDestination(unit, unit.Ap / unit.MoveCost);
        }

        private IAiAction MoveToEscapeDestination(IUnit unit, int stepCount)
        {
            var destination = GetEscapeDestination(stepCount);
            if (AiUtils.UnitAt(unit, destination))
            {
                return null;
            }

            IAiAction action = ActionFactory.CreateMoveAction(unit, destination);
            if (action == null || !action.IsAvaliableAction)
            {
                return null;
            }
            return action;
        }

        private Vector3 GetEscapeDestination(int stepCount)
        {
            Vector3 threatPos = GetThreatPos();
            var graph = IgGame.instance.graph;
            var curNode = graph.FindNodeIndexAt(UnitAi.Unit.Position);

            // Keeps only the newest MaxPathToExclude entries (14 entries become the last 10)
            // before this walk adds more.
            if (_excluded.Count > MaxPathToExclude)
                _excluded = _excluded.Skip(_excluded.Count - MaxPathToExclude).ToList();
                
            for (int i = 0; i < stepCount; i++)
            {
                _excluded.Add(curNode);
                // Each node taken is excluded before the next neighbour is chosen; -1 means no
                // neighbour is left, and the walk ends early.
                int nextNode = graph.FindFarthermostNeighbour(curNode, threatPos, _excluded);

                if (nextNode == -1) break;

                curNode = nextNode;
            }


            return graph[curNode].position;
        }

        private Vector3 GetThreatPos()
        {
            Vector3 threatPos;
            if (UnitAi.Perception.HasAnyTarget())
            {
                IgCoord targetCoord;
                threatPos = UnitAi.Perception.GetNearestKnownTarget(out targetCoord).Position;
            }
            else
            {
                // With no known target, a random point up to RandomVectorLen away on the ground
                // plane stands for the threat, so the flight direction is random.
                Vector2 rndVect = UnityEngine.Random.insideUnitCircle*RandomVectorLen;
                threatPos = UnitAi.Unit.Position + new Vector3(rndVect.x, 0, rndVect.y);
            }
            return threatPos;
        }
    }
}
