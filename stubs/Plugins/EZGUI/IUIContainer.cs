// Stand-in for IUIContainer (AnBSoft EZ GUI): an object that holds controls (panels, list items) and takes in their children.
using UnityEngine;

public interface IUIContainer : IUIObject
{
	void AddChild(GameObject go);
	void RemoveChild(GameObject go);
	void AddSubject(GameObject go);
	void RemoveSubject(GameObject go);
}
