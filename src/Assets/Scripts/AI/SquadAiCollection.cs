/*
 * Holds one team's squads. On a fresh start it builds them from the squad names set on the team's
 * units, and after a save is loaded it restores services on each squad. Init must run before
 * GetOrCreateSquad, because new squads are initialised with the stored locator. Update forwards to
 * every squad and ORs their change flags, but when a lastUnit is given it runs only once per
 * NeedUpdate call.
 */
using System.Collections.Generic;
using System.Linq;
using LORROTEC.FendeTia.Ai.Squad;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    [SaveGameSerialize]
    public class SquadAiCollection : IServiceCreator, Services.ITeamService, LORROTEC.FendeTia.AI.ISquadCollection
    {
        [DoNotSerialize]
        private Services.IServiceLocator _locator;

        [Serialize]
        private readonly List<ISquad> _squads = new List<ISquad>();


        [DoNotSerialize]
        private bool _needUpdate = true;

        public SquadAiCollection() { }

        public void Init(Services.IServiceLocator locator, IgTeam t, bool _afterDeserialize)
        {
            _locator = locator;
            var logger = locator.FindService<ILogger>();
            var unitCollection = locator.FindTeamService<IUnitAiCollection>(t);

            // After deserialization the squads come from the save, so only the locator is kept.
            if (_afterDeserialize) return;

            // Units whose squad name is null or empty belong to no squad, and each distinct name
            // gives one squad.
            var squadNamesList = unitCollection.Agents.Select(ai => ai.Unit.Squad).Where(squadName => !string.IsNullOrEmpty(squadName)).Distinct().ToList();

            if (!squadNamesList.Any())                                
            {
                logger.Log(@"Nobody assigned to squad!");
            }
            else
            {
                logger.Log(@"Found " + squadNamesList.Count + @" squads");
            }

            foreach (var squadName in squadNamesList)
            {
                var squad = GetOrCreateSquad(squadName);
                squad.AddRange(unitCollection.Agents.Where(ai => ai.Unit.Squad == squadName).Cast<IUnitAi>());
            }
        }

        public void OnDeserialized(Services.IServiceLocator locator)
        {
            foreach (var squad in _squads)
            {
                squad.OnDeserialized(locator);
            }

            var logger = locator.FindService<ILogger>();
            logger.Log(@"Deserialized " + _squads.Count + @" squads");
        }

        /// <summary>
        /// Names stay unique: an existing squad with this name is returned instead of a second one
        /// being made.
        /// </summary>
        public ISquad GetOrCreateSquad(string squadName)
        {
            if (string.IsNullOrEmpty(squadName))
                throw new AiException(@"Squad name can't be null or empty!");

            var squad = _squads.FirstOrDefault(s => s.Name == squadName);
            if (squad != null)
                return squad;

            var newSquad = new SquadAi(squadName);
            newSquad.Init(_locator);
            _squads.Add(newSquad);
            return newSquad;
        }

        public ISquad GetSquad(string squadName)
        {
            if (string.IsNullOrEmpty(squadName))
                throw new AiException(@"Squad name can't be null or empty!");

            var squad = _squads.FirstOrDefault(s => s.Name == squadName);
            // Returns null when no squad has this name; unlike GetOrCreateSquad it never creates
            // one.
            return squad;
        }

        public void Update(IUnit lastUnit, out bool result)
        {
            result = false;

            // A null lastUnit always updates. With a lastUnit the update runs once and then waits
            // for NeedUpdate, so two such calls with no NeedUpdate between them update only on the
            // first.
            if (!_needUpdate && lastUnit!=null) return;
            _needUpdate = false;

            foreach (var squad in _squads)
            {
                bool stepResult = false;
                squad.Update(lastUnit, out stepResult);
                result = result || stepResult;
            }
        }

        public void NeedUpdate()
        {
            _needUpdate = true;
        }
    }
}
