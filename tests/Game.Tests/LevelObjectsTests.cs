using UnityEngine;
using Xunit;

public class LevelObjectsTests : GameTest
{
	[Fact]
	public void DoorOpensForAUnitInItsZoneUnlessLocked()
	{
		// a corridor with a door in the (tall) fence between (0,1) and (0,2); the door's zone holds the cells on both sides
		BattleScene level = new BattleScene(new[] { "...." }, BattleScene.Fence(0, 1, 0, 2, true, IgGrid.Fence.Surface.Door));
		GameObject obj = new GameObject("Door");
		obj.AddComponent<IgZone>().cells = new[] { new IgCoord(0, 1), new IgCoord(0, 2) };
		IgDoor door = obj.AddComponent<IgDoor>();
		IgUnit unit = level.Unit(0, 0);
		EngineHost.RunFrames(1);
		int[] path;
		Assert.False(level.game.graph.FindPath(level.Node(0, 0), level.Node(0, 3), out path));
		Assert.False(IgCombat.CheckVisibility(new IgCoord(0, 0), new IgCoord(0, 3)));

		unit.SetupPositionCoord(new IgCoord(0, 1));
		EngineHost.RunFrames(2);
		Assert.True(door.isOpen);
		Assert.True(level.game.graph.FindPath(level.Node(0, 1), level.Node(0, 3), out path));
		Assert.True(IgCombat.CheckVisibility(new IgCoord(0, 0), new IgCoord(0, 3)));

		door.Close();
		door.Lock();
		Assert.False(level.game.graph.FindPath(level.Node(0, 1), level.Node(0, 3), out path));
		unit.SetupPositionCoord(new IgCoord(0, 0));
		EngineHost.RunFrames(2);
		unit.SetupPositionCoord(new IgCoord(0, 1));
		EngineHost.RunFrames(2);
		Assert.True(door.isClosed);
	}
}
