using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CellTriggerTests : GameTest
{
	readonly BattleScene level;
	readonly List<string> calls = new List<string>();

	public CellTriggerTests()
	{
		// One row of five cells, columns 0 to 4. The zone covers columns 2 and 3, so units placed
		// at 0 and 1 start outside it.
		level = new BattleScene(new[] { "....." });
	}

	// A trigger of the level on the cells (0,2) and (0,3), its zone on its object as the scene holds them;
	// the calls record its callbacks (with the state before) and the trigger events it fires
	IgCellTrigger Trigger()
	{
		GameObject obj = new GameObject("Trigger");
		obj.AddComponent<IgZone>().cells = new[] { new IgCoord(0, 2), new IgCoord(0, 3) };
		IgCellTrigger trigger = obj.AddComponent<IgCellTrigger>();
		trigger.onEnter += (unit, before) => calls.Add("enter " + unit.name + " " + before);
		trigger.onExit += (unit, before) => calls.Add("exit " + unit.name + " " + before);
		IgGameEventDispatcher.AddHandler(e =>
		{
			IgGameEvent.Trigger t = e as IgGameEvent.Trigger;
			if(t != null)
				calls.Add("event " + t.unit.name + " " + t.enter);
		});
		return trigger;
	}

	IgUnit Unit(string name, int col)
	{
		IgUnit unit = level.Unit(0, col);
		unit.name = name;
		return unit;
	}

	// The unit is set into a cell as the mission scripts place units; the next frame it tells the game (UnitInCell)
	static void Move(IgUnit unit, int col)
	{
		unit.SetupPositionCoord(new IgCoord(0, col));
		EngineHost.RunFrames(1);
	}

	[Fact]
	public void UnitsEnterAndLeaveTheZone()
	{
		IgCellTrigger trigger = Trigger();
		IgUnit a = Unit("a", 0);
		IgUnit b = Unit("b", 1);
		// One frame lets the first placements settle. Units that start outside the zone must cause
		// no callbacks.
		EngineHost.RunFrames(1);
		Assert.Empty(calls);

		Move(a, 2);
		// A move from 2 to 3 stays inside the zone and adds nothing. The second unit's enter then
		// sees the state already true.
		Move(a, 3);
		Move(b, 2);
		Assert.Equal(new[] { "enter a False", "event a True", "enter b True", "event b True" }, calls);
		Assert.True(trigger.state);

		calls.Clear();
		Move(a, 4);
		// A killed unit counts as leaving the zone, just as one that moves out does.
		b.Kill(IgUnit.DieReason.Unknown);
		Assert.Equal(new[] { "exit a True", "event a False", "exit b True", "event b False" }, calls);
		Assert.False(trigger.state);
	}

	[Fact]
	public void DeactivatedTriggerFollowsItsUnitsSilently()
	{
		IgCellTrigger trigger = Trigger();
		IgUnit a = Unit("a", 0);
		EngineHost.RunFrames(1);

		trigger.Deactivate();
		Move(a, 2);
		// Deactivated, the trigger still tracks its state but calls nothing. Ending inside at 3 is
		// why the move to 1 after Activate reports an exit.
		Assert.True(trigger.state);
		Move(a, 4);
		Assert.False(trigger.state);
		Move(a, 3);
		Assert.Empty(calls);

		trigger.Activate();
		Move(a, 1);
		Assert.Equal(new[] { "exit a True", "event a False" }, calls);
	}
}
