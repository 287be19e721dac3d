/*
 * Shows a confirm dialog with a title, a text and yes/no buttons, and runs the chosen callback
 * once the panel has finished dismissing. Start wires the buttons and the full-screen block panel,
 * then hides both panels. ShowRightBigMessage calls Start itself when needed, so it works before
 * Unity has run Start. A release on the block panel counts as No.
 */
using UnityEngine;

public partial class IgRightBigMessage : MonoBehaviour 
{
	public			UIPanel				parentPanel;
	public			IgGUIInputHelper 	yesBtn;
	public			IgGUIInputHelper 	noBtn;
	public			IgGUIInputHelper 	noBtnBig;
	public 			IgFullscreenPanel 	blockPanel;
	[LocalizationField("RightBigMessageText")]
	public 			IgLocalized 		message;
	[LocalizationField("RightBigMessageTitle")]
	public 			IgLocalized 		title;

	private			System.Action 		onYes;
	private			System.Action 		onNo;
	private			bool				isShow;
	private			bool				wasStarted;
	
	public 			bool 				IsShow	{	get {return isShow;}	}
	
	// Use this for initialization
	void Start () 
	{
		if(wasStarted)
			return;
		wasStarted = true;
		
		yesBtn.Clicked += OnYesInput;
		noBtn.Clicked += OnNoInput;
		noBtnBig.Clicked += OnNoInput;
		blockPanel.AddInputDelegate(InputBlockPanel);
		
		parentPanel.DismissImmediate();
		blockPanel.DismissImmediate();
	}

	public void ShowRightBigMessage([LocalizationTag("RightBigMessageTitle")] IgLocalizationTag title_tag, [LocalizationTag("RightBigMessageText")] IgLocalizationTag message_tag , System.Action  _onYes, System.Action _onNo)
	{
		if(!wasStarted)
			Start();
		
		isShow = true;
		message.Localize(message_tag);
		title.Localize(title_tag);
		
		blockPanel.BringInImmediate();
		parentPanel.BringIn();
		
		// Buttons follow the callbacks given: yes plus the small no when both are set, only the
		// big no when only onNo is set, and only yes when only onYes is set.
		IgGUIManager.SetEnableEZGUI(yesBtn.gameObject, _onYes != null, true);
		IgGUIManager.SetEnableEZGUI(noBtn.gameObject, _onNo != null && _onYes != null, true);
		IgGUIManager.SetEnableEZGUI(noBtnBig.gameObject, _onNo != null && _onYes == null, true);
		onYes = _onYes;
		onNo = _onNo;
	}
	
	void OnYesInput()
	{
		if(onYes != null)
		{
			// Queued on onDismissed so the callback runs after the hide finishes; it clears onYes
			// after running.
			parentPanel.onDismissed += delegate  ()
			{
				onYes();
				onYes = null;
			};
		}
		
		Hide();
	}
	
	void OnNoInput()
	{
		if(onNo != null)
		{
			parentPanel.onDismissed += delegate  ()
			{
				onNo();
				onNo = null;
			};
		}
		
		Hide();
	}

	void InputBlockPanel(ref POINTER_INFO ptr)
	{
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		   return;
		OnNoInput();		
	}
}
