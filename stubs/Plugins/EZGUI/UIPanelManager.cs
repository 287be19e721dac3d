// Stand-in for UIPanelManager (AnBSoft EZ GUI, with the game's panelsList): holds a set of panels of which one is shown, brings one in (dismissing the one shown) and dismisses the current one.
using System.Collections.Generic;
using UnityEngine;

public class UIPanelManager : MonoBehaviour, IUIContainer
{
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack
	}

	public UIPanelBase initialPanel;
	public bool deactivateAllButInitialAtStart;

	[System.NonSerialized] List<UIPanelBase> panels = new List<UIPanelBase>();
	[System.NonSerialized] UIPanelBase curPanel;
	[System.NonSerialized] EZInputDelegate inputDelegate;
	[System.NonSerialized] bool scanned;
	[System.NonSerialized] bool m_controlIsEnabled = true;

	// The game's addition: the panels held
	public List<UIPanelBase> panelsList
	{
		get
		{
			Scan();
			return panels;
		}
	}

	void Scan()
	{
		if(scanned)
			return;
		scanned = true;
		foreach(UIPanelBase panel in GetComponentsInChildren<UIPanelBase>(true))
		{
			if(!panels.Contains(panel))
				panels.Add(panel);
		}
		panels.Sort((a, b) => a.index.CompareTo(b.index));
	}

	protected virtual void Start()
	{
		Scan();
		if(initialPanel != null)
		{
			if(deactivateAllButInitialAtStart)
			{
				foreach(UIPanelBase panel in panels)
				{
					if(panel != initialPanel)
						panel.gameObject.SetActiveRecursively(false);
				}
			}
			curPanel = initialPanel;
			initialPanel.BringInImmediate();
		}
	}

	public void AddChild(GameObject go)
	{
		UIPanelBase panel = go == null ? null : go.GetComponent<UIPanelBase>();
		if(panel == null)
			return;
		Scan();
		if(!panels.Contains(panel))
			panels.Add(panel);
		panel.Container = this;
	}

	public void RemoveChild(GameObject go)
	{
		UIPanelBase panel = go == null ? null : go.GetComponent<UIPanelBase>();
		if(panel == null)
			return;
		panels.Remove(panel);
		if(curPanel == panel)
			curPanel = null;
	}

	public void AddSubject(GameObject go)
	{
	}

	public void RemoveSubject(GameObject go)
	{
	}

	public void BringIn(UIPanelBase panel)
	{
		if(panel == null)
			return;
		Scan();
		if(curPanel != null && curPanel != panel)
			curPanel.StartTransition(SHOW_MODE.DismissForward);
		curPanel = panel;
		panel.StartTransition(SHOW_MODE.BringInForward);
	}

	public void Dismiss()
	{
		if(curPanel != null)
			curPanel.Dismiss();
		curPanel = null;
	}

	public void DismissImmediate()
	{
		if(curPanel != null)
			curPanel.DismissImmediate();
		curPanel = null;
	}

	// IUIObject: the manager hears the input of its panels
	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public IUIContainer Container
	{
		get { return null; }
		set { }
	}

	public bool IsDraggable
	{
		get { return false; }
		set { }
	}

	public float DragOffset
	{
		get { return 0f; }
		set { }
	}

	public bool DropHandled
	{
		get { return false; }
		set { }
	}

	public void OnInput(POINTER_INFO ptr)
	{
		if(m_controlIsEnabled && inputDelegate != null)
			inputDelegate(ref ptr);
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}
}
