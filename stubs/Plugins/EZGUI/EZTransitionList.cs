// Stand-in for EZTransitionList (AnBSoft EZ GUI): the transitions of a panel or control, found by name.
using System;

[Serializable]
public class EZTransitionList
{
	public EZTransition[] list = new EZTransition[0];

	public EZTransitionList()
	{
	}

	public EZTransitionList(EZTransition[] l)
	{
		list = l ?? new EZTransition[0];
	}

	public EZTransition Find(string name)
	{
		if(list == null)
			return null;
		foreach(EZTransition transition in list)
		{
			if(transition != null && transition.name == name)
				return transition;
		}
		return null;
	}
}
