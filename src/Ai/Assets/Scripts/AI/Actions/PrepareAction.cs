/*
 * Computes an integer turn priority for a unit. A non-negative ActionPriority set on the unit wins
 * outright. Otherwise the mission difficulty from AiSettings picks the rule: HARD and above use
 * the class rank plus current Hp, NORMAL uses the class rank alone, and anything lower uses the
 * unit's Id. The logger obtained in Init is read only in the unknown-class branch, so Init must
 * run before GetPriority can reach that branch.
 */
namespace LORROTEC.FendeTia.Ai
{
    public class TurnPriorityCalculator : LORROTEC.FendeTia.Ai.Services.IInitializableService
    {
        private ILogger _logger;

        public void Init(LORROTEC.FendeTia.Ai.Services.IServiceLocator locator)
        {
            _logger = locator.FindService<ILogger>();
        }

        public int GetPriority(LORROTEC.FendeTia.AI.Units.IUnit unit)
        {
			// A negative ActionPriority means no fixed value is set and the difficulty rules
			// apply; zero counts as set and is returned as is.
			if (unit.ActionPriority >= 0)
				return unit.ActionPriority;

			var difficulty = AiSettings.Instance.Difficulty;

            if (difficulty >= IgMissionDifficulty.HARD)
			{
				// Hp is added on top of the class rank, so a Sniper with 30 Hp on HARD gets 1000 +
				// 30 = 1030.
				var classPriority = GetPriorityByClass(unit);
				return classPriority + unit.Hp;
			}
			
			if (difficulty >= IgMissionDifficulty.NORMAL)
			{
				return GetPriorityByClass(unit);
			}
			
			return (int)unit.Id;
        }

        private int GetPriorityByClass(LORROTEC.FendeTia.AI.Units.IUnit unit)
        {
            var unitClass = unit.UnitClass;

            switch (unitClass)
            {
                case IgUnit.Class.Scout:
                    return 1;

                case IgUnit.Class.Sniper:
                    return 1000;

                case IgUnit.Class.Assault:
                    return 2000;

                case IgUnit.Class.Grenade:
                    return 3000;

                case IgUnit.Class.Machinegun:
                    return 4000;

                case IgUnit.Class.Boss:
                    return 5000;

                case IgUnit.Class.Suicide:
                    return 10;

				case IgUnit.Class.Medico:
					return 4500;
				
				// Everyman and Console share 100000, the largest value in the table.
				case IgUnit.Class.Everyman:
                case IgUnit.Class.Console:
                    return 100000;
				
				// Hostage shares 2000 with Assault, so at NORMAL the two classes tie.
				case IgUnit.Class.Hostage:
					return 2000;

                default:
                    // An unlisted class is logged and gets 10000, which sits between Medico's 4500
                    // and the 100000 of Everyman and Console.
                    _logger.Log("Can't find priority for class " + unitClass);
                    return 10000;
            }
        }
    }
}
