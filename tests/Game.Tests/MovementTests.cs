using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MovementTests : GameTest
{
	[Fact]
	public void UnitWalksItsPathAsFarAsItsActionPointsGo()
	{
		// the way from (0,0) to (0,3) goes round by the north row: 5 steps of 5 points, the unit has 24
		BattleScene level = new BattleScene(new[] { "....", ".##." });
		IgUnit unit = level.Unit(0, 0);
		List<IgCoord> cells = new List<IgCoord>();
		IgGameEventDispatcher.AddHandler(e =>
		{
			IgGameEvent.UnitInCell moved = e as IgGameEvent.UnitInCell;
			if(moved != null)
				cells.Add(moved.newCell);
		});
		// One frame lets the scene settle; any cell events from it are dropped so only the walk is
		// recorded.
		EngineHost.RunFrames(1);
		cells.Clear();

		// as the player's tap or the AI moves a unit
		IgCombat.PathDetails path = new IgCombat.PathDetails();
		Assert.True(level.combat.BuildPath(unit, new IgCoord(0, 3), path));
		level.combat.TryFollowPath(unit, path);
		EngineHost.RunFrames(150);

		Assert.Equal(new[] { new IgCoord(1, 0), new IgCoord(1, 1), new IgCoord(1, 2), new IgCoord(1, 3) }, cells);
		Assert.Equal(new IgCoord(1, 3), unit.coord);
		// Four steps of 5 spend 20 of the 24 points, leaving 4, too few for the fifth step.
		Assert.Equal(4, unit.ap);

		// with fewer points than a step it stays
		Assert.True(level.combat.BuildPath(unit, new IgCoord(0, 3), path));
		level.combat.TryFollowPath(unit, path);
		EngineHost.RunFrames(30);
		Assert.Equal(new IgCoord(1, 3), unit.coord);
	}
}
