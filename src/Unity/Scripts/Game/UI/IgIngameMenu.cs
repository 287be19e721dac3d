/*
 * In-game menu that shows the shared background while it is brought in and hides it on dismiss,
 * with an invisible control that toggles combat debug mode.
 */
using UnityEngine;

public class IgIngameMenu : MonoBehaviour
{
	public IgInvisibleControl debug;

	private void Awake()
	{
		this.debug.AddInputDelegate(new EZInputDelegate(this.OnDebug));
	}

	private void OnBringIn()
	{
		if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
		{
			// The delegate passed to Show sends the combat UI back to play.
			IgSingletonMonoBehaviour<IgBackground>.i.Show(this, delegate
			{
				IgSingletonMonoBehaviour<IgCombatUI>.i.OnBackToPlay();
			}, false);
		}
	}

	private void OnDismiss()
	{
		if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgBackground>.i.Hide(this);
		}
	}

	private void OnDebug(ref POINTER_INFO ptr)
	{
		// Toggles only on release, and only when the combat UI has debug options.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE && IgSingletonMonoBehaviour<IgCombatUI>.i.DebugOptions != null)
		{
			IgSingletonMonoBehaviour<IgCombatUI>.i.DebugOptions.enableDebug = !IgSingletonMonoBehaviour<IgCombatUI>.i.DebugOptions.enableDebug;
		}
	}
}
