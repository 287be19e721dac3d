using UnityEngine;

// One OnGUI for the debug drawers of the whole game: they switch themselves on and off here
public class IgOnGUI : IgSingletonMonoBehaviourAuto<IgOnGUI>
{
	public delegate void OnGUIDelegate();

	event OnGUIDelegate drawers;

	public override bool Awake()
	{
		if (!base.Awake())
			return false;

		Util.DontDestroyOnLoad(gameObject);
		return true;
	}

	// Flips the flag and adds the drawer when it becomes set, removes it otherwise
	public void Switch(ref bool enabled, OnGUIDelegate drawer)
	{
		enabled = !enabled;

		drawers -= drawer;
		if (enabled)
			drawers += drawer;
	}

	public void Del(OnGUIDelegate drawer)
	{
		drawers -= drawer;
	}

	void OnGUI()
	{
		if (drawers != null)
			drawers();
	}
}
