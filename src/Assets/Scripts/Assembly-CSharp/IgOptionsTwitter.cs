/*
 * Drives a Twitter options panel that either shows the linked account name or asks for a PIN.
 * Start subscribes UpdateInfo to the shared IgTwitterManager state changes and refreshes once.
 * TwitterPinClick sends the PIN field text, and its callback updates the name, the message and the
 * wait animation. AutoStartLogin switches to mini mode, where UpdateInfo stops reacting and the
 * share dialog's login panel is shown and later hidden. OnDestroy unsubscribes and tags the object
 * "DEST" so that callbacks arriving later return early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgOptionsTwitter : MonoBehaviour 
{
	bool wasStarted;
	public SpriteText twitter_name;
	[LocalizationField("OptionsTwitterMessage")]
	public IgLocalized twitter_message;
	public PackedSprite twitter_wait;
	
	public IgGUIInputHelper	 twitter_pin_btn;
	public UITextField		 twitter_pin_field;
	
	//Пучек элементов для пина
	public GameObject		 twitter_pin_elements;
	
	/// <summary>
	/// Set only by AutoStartLogin; once true, UpdateInfo returns at once and a successful PIN also
	/// hides the share dialog's login panel.
	/// </summary>
	bool					 miniMode = false;
	
	void Start()
	{
		// Keeps UpdateInfo and the click handler from being subscribed twice.
		if(wasStarted)
			return;
		wasStarted = true;
		SetTwitterInfo();
	}
	
	void SetTwitterInfo()
	{
		SetWaiting(false);
		
		twitter_pin_btn.Clicked += TwitterPinClick;
		
		IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.changeTwitterState += UpdateInfo;
		UpdateInfo(ChangeStateReason.NOREASON);
	}
	
	void SetOptionsTwitterMessage([LocalizationTag("OptionsTwitterMessage")]IgLocalizationTag strId)
	{
		twitter_message.Localize(strId);
	}
	
	void TwitterPinClick()
	{
		// With a saved login no PIN is needed, so the click is ignored.
		if(IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.WasSaveLogin)
			return;
		
		SetOptionsTwitterMessage(IgLocalizationTag.space);
		
		SetWaiting(true);
		
		IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.PinClick
		(
						(bool success) =>
						{			
							// The manager may answer after this component is destroyed;
							// OnDestroy's DEST tag makes the callback return before touching the
							// UI.
							if(this == null || gameObject == null || gameObject.tag == "DEST") return;
							if(success)
							{
								SetOptionsTwitterMessage(IgLocalizationTag.space);
								if(twitter_name)
								{
									twitter_name.Text = IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.twitter_name;
								}
								
								IgGUIManager.SetEnableEZGUI(twitter_pin_elements, false);
								
								if(miniMode)
								{
									IgSingletonMonoBehaviour<IgShareDialog>.i.HideLoginPanel((System.Action)(() => 
									{
									}));
								}
								
							}
							else
							{
								SetOptionsTwitterMessage(IgLocTag.TWI_ERR_PIN);
							}
							// Runs on both outcomes so the wait animation always stops.
							SetWaiting(false);
						}, twitter_pin_field.Text
		);
	}
	
	void SetWaiting(bool en)
	{
		// twitter_wait is optional; without it nothing is shown.
		if(!twitter_wait)
			return;
		
		if(en)
		{
			IgGUIManager.SetEnableEZGUI(twitter_wait.gameObject, true);
			twitter_wait.PlayAnim("sand clock");
		}
		else
		{
			IgGUIManager.SetEnableEZGUI(twitter_wait.gameObject, false);
			twitter_wait.StopAnim();
		}
	}
	
	/// <summary>
	/// The reason is ignored; the manager's WasSaveLogin alone decides whether the name is shown
	/// with an empty message, or cleared with a PIN prompt.
	/// </summary>
	void UpdateInfo(ChangeStateReason reason)
	{
		if(miniMode)
		{
			return;
		}
	
		if(IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.WasSaveLogin)
		{
			if(twitter_name)
			{
				twitter_name.Text = IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.twitter_name;
			}
			SetOptionsTwitterMessage(IgLocalizationTag.space);
		}
		else
		{
			if(twitter_name)
			{
				twitter_name.Text = string.Empty;
			}
			
			SetOptionsTwitterMessage(IgLocTag.TWI_TYPEPIN);
		}
		
		// The PIN elements appear only while this object is active and no login is saved.
		IgGUIManager.SetEnableEZGUI(twitter_pin_elements, Util.IsActiveSafe(gameObject) && !IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.WasSaveLogin);
	}
	
	void OnEnable()
	{
		IgGUIManager.SetEnableEZGUI(twitter_pin_elements, !IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.WasSaveLogin);
		
		// Clears any earlier PIN each time the panel is shown.
		twitter_pin_field.Text = string.Empty;
		
		// Started by name so OnDisable and DelayedHidePanel can stop it by name.
		StartCoroutine("ColorCaret");
	}
	
	void OnDisable()
	{
		StopCoroutine("ColorCaret");
	}
	
	void OnDestroy()
	{
		if(IgSingletonMonoBehaviourAuto<IgTwitterManager>.isInstantiated)
		{
			IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.changeTwitterState -= UpdateInfo;
		}
		
		if(Application.isPlaying)
			gameObject.tag = "DEST";
	}

	void AutoStartLogin()
	{
		miniMode = true;
		IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.Login((bool success) =>
		{
			if(this == null || gameObject == null || gameObject.tag == "DEST") return;
			IgSingletonMonoBehaviour<IgShareDialog>.i.ShowLoginPanel((System.Action)(() => 
			{
			}));
			
			if(success)
			{
				// After a successful login request, the PIN controls are shown for the user to
				// enter the PIN.
				IgGUIManager.SetEnableEZGUI(twitter_pin_elements, true);
				SetOptionsTwitterMessage(IgLocTag.TWI_TYPEPIN);
			}
			else
			{
				IgGUIManager.SetEnableEZGUI(twitter_pin_elements, false);
				SetOptionsTwitterMessage(IgLocTag.TWI_ERR_CONNECT);
				StartCoroutine(DelayedHidePanel());
			}
		});
	}
	
	IEnumerator DelayedHidePanel()
	{
		StopCoroutine("ColorCaret");
		// Each pass adds 0.1 s, and a pass that finds the manager still waiting resets timer
		// first, so the panel hides roughly 5 s after waiting ends.
		float timer = 0f, t = 0.1f;
		
		while(true)
		{
			if(IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.isWaiting)
			{
				timer = 0f;
				yield return null;
			}
			
			yield return new WaitForSeconds(t);
			timer += t;
			
			if(timer > 5f) break;
		}
		
		IgSingletonMonoBehaviour<IgShareDialog>.i.HideLoginPanel((System.Action)(() => 
		{
		}));
	}
	
	IEnumerator ColorCaret()
	{
		float caretAlpha = twitter_pin_field.color.a;
		bool caretDis = false;
		AutoSprite caret;
		
		while(true)
		{
			// Read every frame because the caret may not exist yet; frames without one leave the
			// alpha as it is.
			caret = twitter_pin_field.GetCaret();
			
			if(caret != null)
			{
				// Alpha moves by 0.02 per frame and turns at 0 and 1, so one full fade takes 50
				// frames.
				if(caretDis)
					caretAlpha = Mathf.Min(1f, caretAlpha + 0.02f);
				else
					caretAlpha = Mathf.Max(0f, caretAlpha - 0.02f);
				
				if(caretDis && Mathf.Approximately(caretAlpha, 1f))
				{
					caretDis = false;
				}
				
				if(!caretDis && Mathf.Approximately(caretAlpha, 0f))
				{
					caretDis = true;
				}
				
				// The caret is never drawn more opaque than the field itself.
				caretAlpha = Mathf.Min(twitter_pin_field.color.a, caretAlpha);
				
				caret.SetColor(new Color(1f, 1f, 1f, caretAlpha));
			}
			
			yield return null;
		}
	}
}
