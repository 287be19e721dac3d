/*
 * Declares what a unit knows: known enemy targets with nearest and priority picks, suspicious
 * points with a time value, a return point, a beacon, a door to open and an alert state that can
 * be escalated. The NewEnemySpotted event carries spotted enemies, while OnNewTurn, Update and
 * OnRemoveUnit feed changes in.
 */
using LORROTEC.FendeTia.AI.Units;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LORROTEC.FendeTia.Ai.Units
{

    /// <summary>
    /// The two values accepted by EscalateState.
    /// </summary>
    public enum PerceptionState
    {
        Calm, ReadyToFight
    }

    [SaveGameSerialize]
    public interface IPerception
    {
        event Action<IUnit> NewEnemySpotted;

        IUnit Unit { set; }

        bool HasAnyTarget();

        IEnumerable<IUnit> GetKnownTargets();

        /// <summary>
        /// Returns an IgCoord through the out parameter alongside the unit.
        /// </summary>
        IUnit GetNearestKnownTarget(out IgCoord inval);

        /// <summary>
        /// The priority overloads differ only by the wasChanged flag; the parameterless one returns
        /// just the unit.
        /// </summary>
        IUnit GetPriorityKnownTarget(out IgCoord firepos, IEnumerable<IUnit> targets);

        IUnit GetPriorityKnownTarget(out IgCoord firepos, IEnumerable<IUnit> targets, bool wasChanged);

        IUnit GetPriorityKnownTarget();

        bool TargetsChanged { get; set; }

        IEnumerable<Vector3> GetSuspiciousPoints();

        bool HasAnySuspiciousPoint();

        void AddSuspiciousPoint(Vector3 point, int time);

        void SetReturnPoint(Vector3 point);

        void ResetReturnPoint();

        bool HasReturnPoint();

        Vector3 GetReturnPoint();

        Vector3 GetNearestSuspiciousPoint();

        Vector3 GetBeacon();

        bool HasBeacon();

        bool IsControlledByBeacon();

        void OnNewTurn();

        [SaveGameSerializeExclude]
        void OnRemoveUnit(IUnit removedUnit);

        bool EnemyJustAdded(IUnit enemyUnit);
        bool SetVisible(IUnit enemyUnit);

        void EscalateState(PerceptionState state);

        void SetDoorToOpen(IgDoor door);

        IgDoor GetDoorToOpen();

        void Update(IgTeam team);

        [SaveGameSerializeExclude]
        void DrawGizmos();
    }
}
