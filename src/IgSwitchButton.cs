/*
 * A toggle button on the combat UI that tracks a world-space locator and shows or hides its panel
 * from frame-by-frame conditions. The constructor adds the prefab as a child of the combat UI and
 * registers OnToggle for input. The owner calls Update every frame to move the button and bring
 * its panel in or dismiss it, and calls SwitchState to set the shown state. Taps reach the
 * callback only while the button is visible.
 */
using UnityEngine;

public class IgSwitchButton
{
    System.Action onTap = null;
	bool visible;
	GameObject uiInstance;
    UIStateToggleBtn toggle;
	UIPanel panel;
    AudioSource audioSource;
    bool makeSound = true;

    public IgSwitchButton(GameObject uiPrefab, System.Action onTap)
	{
        this.onTap = onTap;
        uiInstance = IgCombatUI.i.gameObject.AddChild(uiPrefab.transform);
		toggle = uiInstance.GetComponentInChildren<UIStateToggleBtn>();
		toggle.AddInputDelegate(OnToggle);
        toggle.changeStateOnInvoke = false;
		panel = uiInstance.GetComponentInChildren<UIPanel>();
        audioSource = uiInstance.GetComponentInChildren<AudioSource>();
	}

    public IgSwitchButton(GameObject uiPrefab, System.Action onTap, bool sound) : this(uiPrefab, onTap)
    {
        makeSound = sound;
    }

    public void SwitchState(bool state)
    {
        toggle.SetToggleState(state ? 1 : 0);
        ButtonResize();
        if (makeSound)
        {
            IgGUIManager.PlayGUIAudioSource(audioSource);
        }
    }

    public void Update(GameObject locator, bool visibleState, bool temporaryVisible, bool state)
    {
        if (toggle.gameObject.IsActiveSafe() && IgCamera.getCamera != null && locator != null)
        {
            Vector3 localPos = IgCombatUI.i.WorldToUISpace(locator.transform.position, uiInstance.transform.localPosition.z);
            uiInstance.transform.localPosition = localPos;
        }

        // Because && binds tighter than ||, temporaryVisible skips only the game-state check (game
        // present, not paused, in COMBAT); the locator, camera, player-turn and unit-info checks
        // still apply.
        var shouldBeVisible =
            (visibleState || temporaryVisible)
            && locator != null && IgCamera.isInstantiated && IgCamera.getCamera != null && IgCombat.i.turnTeam.isPlayerControlled
            && (IgGame.isInstantiated && !IgGame.i.isPaused && IgGame.i.gameState == IgGameState.COMBAT || temporaryVisible)
            && IgCombatUI.isInstantiated && !IgCombatUI.i.IsUnitInfoOpen();
        // The panel is changed only on a transition: it is dismissed when it stops being wanted
        // and brought in when it becomes wanted.
        if (visible && !shouldBeVisible)
        {
			if (panel.animation != null)
			{
				panel.animation.Stop();
			}
            panel.Dismiss();
			visible = false;
        }
        else if (!visible)
        {
			if (shouldBeVisible)
			{
                panel.onBroughtIn += delegate
                {
                    if (panel.animation != null)
                    {
                        panel.animation.Play();
                    }
				};
				panel.BringIn();
				toggle.SetToggleState(state ? 1 : 0);
				ButtonResize();
				visible = true;
			}
        }
    }

    void OnToggle(ref POINTER_INFO ptr)
    {
        if (ptr.pressObject != toggle)
        {
            return;
        }

        // Taps are ignored while the panel is hidden or being dismissed.
        if ((ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE) && visible)
        {
            if (onTap != null)
            {
                onTap();
            }
        }
    }

    void ButtonResize()
    {
        var scaleW = 1.0f;
        var scaleH = 1.0f;
        if (toggle.renderer != null && toggle.renderer.sharedMaterial != null && toggle.renderer.sharedMaterial.mainTexture != null)
        {
            scaleW = toggle.renderer.sharedMaterial.mainTexture.width;
            scaleH = toggle.renderer.sharedMaterial.mainTexture.height;
        }
        // The frame's pixel aspect is UV size times texture size: UVs 0.25 high and 0.5 wide on a
        // 256×512 texture give 64/256 = 0.25, so a width of 100 becomes a height of 25.
        var hPx = toggle.states[toggle.StateNum].spriteFrames[0].uvs.height * scaleH;
        var wPx = toggle.states[toggle.StateNum].spriteFrames[0].uvs.width * scaleW;
        var rate = hPx / wPx;
        // A zero ratio leaves the size unchanged.
        if (!Mathf.Approximately(0.0f, rate))
        {
            toggle.SetSize((int)toggle.width, (int)(toggle.width * rate));
        }
    }
}
