/*
 * Declares the set of unit AIs: it adds and looks them up by unit, forwards turn, deserialization
 * and update calls, and picks the next AI action.
 */
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.AI.Units;
using System;
using System.Collections.Generic;
using static DynamicDataDesigner.DynamicDataSchemaDesigner;

namespace LORROTEC.FendeTia.Ai.Units
{
	public interface IUnitAiCollection
	{
		IEnumerable<IUnitAi> Agents { get;}

		IUnitAi AddUnit(IUnit unit);

		void RemoveUnit(IUnit unit);

		IUnitAi GetUnitAi(IUnit unit);

		void OnNewTurn();
		void OnDeserialized(IServiceLocator locator);

		void Update();
		/// <summary>
		/// _lastUnit is passed by ref, so the call may replace the caller's unit; OnNextUnit
		/// receives an IUnitAi.
		/// </summary>
		IAiAction GetNextAction(ref IUnitAi _lastUnit, bool fixedUnit, Action<IUnitAi> OnNextUnit);

		void DrawGizmos();
		void NeedUpdatePerceptions();

		List<IgUnit> GetBeholders(IUnit otherUnit);
	}
}
