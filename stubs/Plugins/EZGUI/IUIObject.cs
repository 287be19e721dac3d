// Stand-in for IUIObject (AnBSoft EZ GUI): what every EZ GUI control offers to its callers, with the input and value-changed delegate types. A container (panel, panel manager, scroll list) holds no value and is not dragged: what a control does with value-changed and drag-drop delegates is nothing on it.
using UnityEngine;

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZValueChangedDelegate(IUIObject obj);

public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	string name { get; set; }
	bool controlIsEnabled { get; set; }
	IUIContainer Container { get; set; }
	bool IsDraggable { get; set; }
	float DragOffset { get; set; }
	bool DropHandled { get; set; }
	void OnInput(POINTER_INFO ptr);
	void SetInputDelegate(EZInputDelegate del);
	void AddInputDelegate(EZInputDelegate del);
	void AddValueChangedDelegate(EZValueChangedDelegate del) { }
	void RemoveValueChangedDelegate(EZValueChangedDelegate del) { }
	void SetDragDropDelegate(EZDragDropDelegate del) { }
	void AddDragDropDelegate(EZDragDropDelegate del) { }
	void CancelDrag() { }
}
