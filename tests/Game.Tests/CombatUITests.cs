using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CombatUITests : GameTest
{
	// The player on the combat HUD of a mission: a tap on a team button of the unit actions panel selects that unit
	// (the button waits out a double tap), the panel shows its actions and the camera brings the unit, off the screen
	// at the far end of the level, into its focus area; a tap on the end turn button of the main panel hands the turn
	// to the AI, the button shows the sand clock meanwhile, and the turn comes back to the player
	[Fact]
	public void PlayerSelectsUnitAndEndsTurn()
	{
		BattleLevel.Load(() => BattleTests.BuildScene(new[] { "P...................", "....................", ".H..................", "...................P" }));
		IgCombat combat = IgCombat.i;
		IgCombatUI hud = IgCombatUI.i;
		IgUnit other = Array.Find(IgUnit.units, u => u.team.isPlayerTeam && u != combat.activeAlly);
		Assert.False(IgCamera.i.camera.pixelRect.Contains(IgCamera.i.camera.WorldToScreenPoint(other.position)));

		Assert.True(UIManager.instance.Tap((IUIObject)hud.UnitActions.teamButtons[0].button.Control));
		EngineHost.RunFrames(12);
		Assert.Same(other, combat.activeAlly);
		Assert.Same(other.parms.primary, hud.UnitActions.GetRightButtonSkill(0));
		Assert.True(hud.UnitActions.rightPanel.gameObject.activeInHierarchy);
		EngineHost.RunFrames(60);
		Assert.True(CameraTests.InFocus(other));

		var turns = new List<string>();
		IgGame.i.TurnStartEvent += () => turns.Add(combat.turnTeam.name + " " + hud.NextTurnButton.CurrentState);
		Assert.True(UIManager.instance.Tap((IUIObject)hud.NextTurnButton.button.Control));
		Assert.Equal(IgControlButtonBase.State.Waiting, hud.NextTurnButton.CurrentState);
		for (int frame = 0; frame < 600 && turns.Count < 2; ++frame)
			EngineHost.RunFrame();

		Assert.Equal(new[] { "AI Waiting", "Player Normal" }, turns);
	}

	// The unit of the player's team that holds the resurrection skill falls: the HUD puts the two resurrection FX
	// (from their prefabs) over its body, the waiting one playing since the unit may be brought back and nobody of
	// its team can do it now
	[Fact]
	public void FallenUnitGetsResurrectionFx()
	{
		BattleLevel.Load(BattleTests.BuildScene);
		IgCombatUI hud = IgCombatUI.i;
		IgUnit fallen = Array.Find(IgUnit.units, u => u.team.isPlayerTeam && u.parms.resurrect != null);

		fallen.Kill(IgUnit.DieReason.Unknown);
		EngineHost.RunFrames(100);

		ParticleSystem[] fx = hud.GetComponentsInChildren<ParticleSystem>();
		Assert.Equal(2, fx.Length);
		Assert.True(fx[0].isPlaying);
		Assert.False(fx[1].isPlaying);
	}
}
