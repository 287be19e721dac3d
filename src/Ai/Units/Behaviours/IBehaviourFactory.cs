/*
 * Declares creation of a behaviour instance from a BehaviourType value.
 */
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
	public interface IBehaviourFactory
	{
		IBehaviour CreateBehaviourByType(BehaviourType behaviourType);
	}
}
