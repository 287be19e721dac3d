/*
 * Hooks each configured control so that a release or tap ending on the object it started on plays
 * the optional click sound and sends the named message to the combat UI instance. Redirects are
 * wired only once, in Awake.
 */
using UnityEngine;
using System;

public class IgCombatUIRedirector : MonoBehaviour
{
	[Serializable]
	public class Redirect
	{
		public AutoSpriteControlBase control;
		public string method;
		public IgGUIManager.CLICKS sound;
	}
	
	public Redirect[] redirects = new Redirect[] {};
	
	void Awake()
	{
		foreach(Redirect r in redirects)
			MakeRedirect(r);
	}
	
	void MakeRedirect(Redirect r)
	{
		EZInputDelegate d = delegate(ref POINTER_INFO p){
			// Ignores pointers that were pressed on one object and released over another.
			if (p.pressObject != p.targetObj) return;
			
			if (p.evt == POINTER_INFO.INPUT_EVENT.RELEASE || p.evt == POINTER_INFO.INPUT_EVENT.TAP)
			{
				if (r.sound != IgGUIManager.CLICKS.NONE && IgGUIManager.isInstantiated)
				{
					IgGUIManager.instance.PlaySoundClick(r.sound);
				}
				IgCombatUI.instance.SendMessage(r.method);
			}
		};
		
		// A null control fails this type test and throws, so any redirects after it in the array
		// are not wired.
		if (r.control is AutoSpriteControlBase)
			r.control.AddInputDelegate(d);
		else
			throw new Exception();
	}
}
