using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// One unit hit by an enemy's skill.
	/// </summary>
	public class AttackInfo
	{
		public AttackInfo(IUnit attacker, IUnit target, bool suspicious)
		{
			Attacker = attacker;
			Target = target;
			// AttackRegistry takes this from the raw data of the skill that reached the target.
			suspiciousForAI = suspicious;
		}

		public IUnit Attacker { get; private set; }

		public IUnit Target { get; private set; }

		/// <summary> The AI does not learn who attacked, only that something happened at the target </summary>
		public readonly bool suspiciousForAI;
	}
}
