/*
 * Holds one IUnit wrapper for each registered IgUnit, in an array that is saved with the game. On
 * a fresh game, Init wraps every IgUnit in IgUnit.units; when deserializing, it keeps the loaded
 * array. The team and enemy queries are deferred filters over the array, so their results reflect
 * IsDead at the moment they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class UnitCollection : IInitializableService, IServiceCreator, IUnitCollection
    {
        [Serialize]
        private IUnit[] _units = new IUnit[0];

        public UnitCollection() { }

        public void Init(IServiceLocator locator)
        {
            if (locator.IsDeserialization())
            {
                return;
            }

            foreach (var igUnit in IgUnit.units)
            {
                AddUnit(igUnit);
            }
        }

        public IEnumerable<IUnit> AllUnits
        {
            get { return _units; }
        }

        public IUnit this[int idx]
        {
            get { return _units[idx]; }
        }

        public int Count
        {
            get { return _units.Length; }
        }

        public IEnumerable<IUnit> GetAliveUnitsByTeam(IgTeam team)
        {
            return _units.Where(u => !u.IsDead && u.Team == team);
        }

        public IEnumerable<IUnit> GetAliveEnemies(IgTeam team)
        {
            // A unit counts as an enemy when its own team reports an Enemy relation toward the
            // given team; the relation in the other direction is not checked.
            return _units.Where(u => !u.IsDead && u.Team.RelationTo(team) == IgTeam.Relation.Enemy);
        }

        public IUnit AddUnit(IgUnit igUnit)
        {
            if (igUnit == null)
            {
                throw new AiException("You are trying to add null reference");
            }

            // Duplicates are rejected by IgUnit reference before any wrapper is created, so each
            // IgUnit maps to at most one IUnit.
            if (GetUnitByIgUnit(igUnit) != null)
            {
                throw new AiException("This unit already registered!");
            }
            var unit = new LORROTEC.FendeTia.AI.Units.Unit(igUnit);
            IgUtils.ArrayAppend(ref _units, unit);
            return unit;
        }

        public void RemoveUnit(IgUnit igUnit)
        {
            if (igUnit == null)
            {
                throw new AiException("You are trying to remove null reference");
            }
            // Entries are matched by IgUnit reference, the same way GetUnitByIgUnit matches them.
            IgUtils.ArrayRemoveIf(ref _units, u => u.IgUnit == igUnit);
        }

        public IUnit GetUnitByIgUnit(IgUnit igUnit)
        {
            return Array.Find(_units, u => u.IgUnit == igUnit);
        }
    }

}
