using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI4
{
	// What the uGUI screens add to the event system:
	// - input locks: several owners may lock the GUI's input at once (LockInput/UnlockInput with themselves as
	//   the key, and a name for a lock of one part; the unnamed lock is all of it);
	// - one user action at a time: the control that acts registers itself (Register) and no other control may act
	//   until it lets go (a button at the end of its frame, a dragged control when the pointer is up);
	// - the back key presses the last shown back button; an auto button is selected when it shows, for the keys
	//   and the gamepad; the selection frame (UISpecialSelection) follows the selected control.
	public class EventSystemExtensions : IgSingletonMonoBehaviour<EventSystemExtensions>
	{
		readonly Dictionary<string, IgLocker> locks = new Dictionary<string, IgLocker>();
		readonly List<ButtonExtension> backButtons = new List<ButtonExtension>();
		readonly List<ButtonExtension> autoButtons = new List<ButtonExtension>();
		IHaveRegister registered;

		#region Locks

		IgLocker GetLock(string name)
		{
			IgLocker l;
			if (!locks.TryGetValue(name ?? string.Empty, out l))
			{
				l = new IgLocker();
				locks.Add(name ?? string.Empty, l);
			}
			return l;
		}

		public void LockInput(object locker)
		{
			LockInput(locker, string.Empty);
		}

		public void LockInput(object locker, string name)
		{
			GetLock(name).Lock(locker);
		}

		public void UnlockInput(object locker)
		{
			UnlockInput(locker, string.Empty);
		}

		public void UnlockInput(object locker, string name)
		{
			GetLock(name).Unlock(locker);
		}

		public bool Locked()
		{
			return Locked(string.Empty);
		}

		public bool Locked(string name)
		{
			if (GetLock(string.Empty).locked)
				return true;
			return !string.IsNullOrEmpty(name) && GetLock(name).locked;
		}

		#endregion

		#region User action

		// Whether the control may act now: nobody else acts
		public bool Register(IHaveRegister control)
		{
			if (control == null || Locked())
				return false;
			if (registered != null && registered != control && !IsGone(registered))
				return false;
			registered = control;
			return true;
		}

		// Some control acts now (a list does not scroll by itself under the user's finger)
		public static bool UserHasAction()
		{
			return isInstantiated && i.registered != null;
		}

		static bool IsGone(IHaveRegister control)
		{
			Object o = control as Object;
			if ((object)o != null && o == null)
				return true;
			return control.gameObject == null || !control.gameObject.activeInHierarchy;
		}

		#endregion

		#region Back and auto buttons

		public void RegisterBackButton(ButtonExtension button)
		{
			backButtons.Remove(button);
			backButtons.Add(button);
		}

		public void UnRegisterBackButton(ButtonExtension button)
		{
			backButtons.Remove(button);
		}

		public void RegisterAutoButton(ButtonExtension button)
		{
			autoButtons.Remove(button);
			autoButtons.Add(button);
			Select(button);
		}

		public void UnRegisterAutoButton(ButtonExtension button)
		{
			autoButtons.Remove(button);
			EventSystem es = EventSystem.current;
			if (es == null || es.currentSelectedGameObject != button.gameObject)
				return;
			ButtonExtension previous = LastActive(autoButtons);
			es.SetSelectedGameObject(previous != null ? previous.gameObject : null);
		}

		static void Select(ButtonExtension button)
		{
			EventSystem es = EventSystem.current;
			if (es != null && button != null)
				es.SetSelectedGameObject(button.gameObject);
		}

		static ButtonExtension LastActive(List<ButtonExtension> buttons)
		{
			buttons.RemoveAll(b => b == null);
			for (int n = buttons.Count - 1; n >= 0; n--)
			{
				if (buttons[n].gameObject.activeInHierarchy && !buttons[n].Locked)
					return buttons[n];
			}
			return null;
		}

		#endregion

		void Update()
		{
			if (Locked() || backButtons.Count == 0)
				return;
			ButtonExtension back = LastActive(backButtons);
			if (back != null && IgSingletonClassic<IgInputManager>.i.GetEscapeDown())
				back.InvokeOnClick();
		}

		void LateUpdate()
		{
			// a control lets go of the action when it can
			if (registered != null && (IsGone(registered) || registered.CanUnregister))
				registered = null;

			if (UISpecialSelection.isInstantiated && EventSystem.current != null)
				UISpecialSelection.i.ProcessGameObject(EventSystem.current.currentSelectedGameObject);
		}
	}
}
