using System.Collections.Generic;
using UnityEngine;

// The balloons over the units in combat: one balloon a unit at a time, the player's units and the enemies
// each from their own prefab. A balloon goes away by itself (IgTooltip) and is then destroyed.
public class IgTooltipManager : IgSingletonMonoBehaviour<IgTooltipManager>
{
	public IgTooltip playerTooltip;
	public IgTooltip enemyTooltip;

	readonly List<IgTooltip> players = new List<IgTooltip>();
	readonly List<IgTooltip> enemies = new List<IgTooltip>();

	public void ShowPlayer(IgTooltip.AnchorFn anchor, IgLocString text, IgUnit unit)
	{
		Show(players, playerTooltip, anchor, text, unit);
	}

	public void ShowEnemy(IgTooltip.AnchorFn anchor, IgLocString text, IgUnit unit)
	{
		Show(enemies, enemyTooltip, anchor, text, unit);
	}

	// The enemies that speak now
	public IgUnit[] GetEnemies()
	{
		Cleanup(enemies);
		var units = new List<IgUnit>();
		foreach (IgTooltip t in enemies)
		{
			IgUnit owner = t.GetOwner();
			if (!t.IsHidden && owner != null && !units.Contains(owner))
				units.Add(owner);
		}
		return units.ToArray();
	}

	public void Hide()
	{
		Cleanup(players);
		Cleanup(enemies);
		foreach (IgTooltip t in players)
			t.Hide();
		foreach (IgTooltip t in enemies)
			t.Hide();
	}

	void Show(List<IgTooltip> list, IgTooltip prefab, IgTooltip.AnchorFn anchor, IgLocString text, IgUnit unit)
	{
		if (prefab == null)
			return;
		Cleanup(list);
		// the unit says one thing at a time
		foreach (IgTooltip t in list)
		{
			if (t.GetOwner() == unit)
				t.Hide();
		}

		IgTooltip tooltip = Radical.AddChild(gameObject, prefab.transform).GetComponent<IgTooltip>();
		tooltip.gameObject.name = prefab.gameObject.name;
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
			IgUIUtils.StartSprites(tooltip.gameObject, IgSingletonMonoBehaviour<IgCombatUI>.i.camera);
		tooltip.Show(anchor, text, true, unit);
		// an anchor off the screen: no balloon
		if (tooltip.IsHidden)
			Destroy(tooltip.gameObject);
		else
			list.Add(tooltip);
	}

	static void Cleanup(List<IgTooltip> list)
	{
		list.RemoveAll(t => t == null);
	}
}
