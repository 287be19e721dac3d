/*
 * Drives a message box that has a head line, body text, yes and no buttons and an optional toggle,
 * all under one parent object. Callers open it with a StandartShow overload. That overload
 * activates the parent, then stores the visibility flags and localization tags and applies them.
 * The parameterless overload reapplies whatever state is already stored. The yes and no handlers
 * hide the box and then call the configured method by name on scriptWithMethodToInvoke.
 */
using System.Collections;
using UnityEngine;

public class IgMainMenu_Logic_SmallOkno : MonoBehaviour
{
	public GameObject parent;
	[LocalizationField("MessageBoxText")]
	public IgLocalized text;
	IgLocalizationTag tagLocalized;
	IgLocalizationTag headText;
	[LocalizationField("MessageBoxHead")]
	public IgLocalized head;
	public GameObject yes,no;
	public UIStateToggleBtn option;
	IgLocalizationTag optionText;
	[LocalizationField("MessageBoxOption")]
	public IgLocalized optionTag;
	public bool optionValue
    {
	    // True only when a toggle is assigned and its state number is non-zero; the setter maps
	    // true to state 1 and false to 0, and does nothing without a toggle.
	    get { return option != null && option.StateNum != 0; }
	    set
	    {
		    if (option != null)
		    {
			    option.SetToggleState(value ? 1 : 0);
		    }
	    }
    }
	public bool isActive { get { return Util.IsActiveSafe(parent); } }
	/// <summary>
	/// showYes starts true, so calling StandartShow() before any setter shows only the yes button.
	/// </summary>
	bool showYes=true,showNo,showOption;


	public MonoBehaviour scriptWithMethodToInvoke; //Указать скрипт вм которым надо вызвать метод
	public string methodYes;//вызвать метод при GameObject yes
	public string methodNo;//  При GameObject no
	public string methodOption;//При смене Option

	
	public void setShowYes(bool tf)
	{
		showYes=tf;
		Util.SetActiveSafe(yes,showYes);
	}
	public bool getShowYes()
	{
		return showYes;
	}
	public void setShowNo(bool tf)
	{
		showNo=tf;
		Util.SetActiveSafe(no,showNo);
	}
	public bool getShowNo()
	{
		return showNo;
	}
	void ShowYesNo()
	{
		Util.SetActiveSafe(yes,showYes);
		Util.SetActiveSafe(no,showNo);
	}
	/// <summary>
	/// The label tag is stored with the flag because ShowOption localizes the label again each time
	/// it runs.
	/// </summary>
	void setShowOption(bool tf,IgLocalizationTag setTag)
	{
		showOption=tf;
		optionText=setTag;
		ShowOption();
	}
	public bool getShowOption()
	{
		return showOption;
	}
	void ShowOption()
	{
		if(option!=null){
			Util.SetActiveRecursivelySafe(option.gameObject,showOption);
		}
		if(optionTag!=null)
		{
			optionTag.Localize(optionText);
			Util.SetActiveRecursivelySafe(optionTag.gameObject, showOption);	
		}
	}
	void setHeadTag(IgLocalizationTag setTag)
	{
		headText=setTag;
		SetHeadText();
	}
	public void SetHeadText()
	{
		if(head==null){return;
			}
		// An empty tag falls back to a fixed placeholder head, so the label is never left blank.
		if(headText.IsEmpty()){
			head.Localize (new IgLocalizationTag("It is Head Text"));
			}
			else
			{
			head.Localize (headText);
			}
		
	}
	void setTextTag(IgLocalizationTag setTag)
	{
		tagLocalized=setTag;
		SetText();
	}
	void SetText()
	{
		if(text==null){return;
			}
		if(tagLocalized.IsEmpty()){
			text.Localize  (new IgLocalizationTag("1111111\n 111111111111111111 \n111111111111111111111\n22\n333333\n444\n5\n6\n777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777777"));
			}
			else
			{
			text.Localize (tagLocalized);
			}
	}

	public void StandartShow()
	{
		Util.SetActiveRecursivelySafe(parent, true);
		ShowYesNo();
		ShowOption();
		SetHeadText();
		SetText();
	}
	
	public void StandartShow(bool tfYES,bool tfNO,IgLocalizationTag tagHead,IgLocalizationTag tagText)
	{
		// In the two-button form the toggle is hidden, its label tag is empty and its value is
		// reset to false.
		StandartShow(tfYES, tfNO, false, tagHead, tagText, IgLocalizationTag.empty, false);
	}
	public void StandartShow(bool tfYES,bool tfNO,bool tfShowOption,IgLocalizationTag headStrid,IgLocalizationTag textStrid, IgLocalizationTag optionStrid,bool optionValue)
    {
	    // The parent is activated first, then each part is stored and applied; the toggle value is
	    // set last, after setShowOption has shown or hidden the toggle.
	    Util.SetActiveRecursivelySafe(parent, true);
	    setShowYes(tfYES);
	    setShowNo(tfNO);
	    setShowOption(tfShowOption, optionStrid);
	    setHeadTag (headStrid);
	    setTextTag (textStrid);

	    this.optionValue = optionValue;
	}
	
	public void StandartHide()
	{
		Util.SetActiveRecursivelySafe(parent, false);
	}
	
	public void StandartBack()
	{
	}
		
	public void ButtonYes()
	{
		StandartHide();
		// The box is hidden first. Nothing is called when no script is set.
		if(scriptWithMethodToInvoke!=null)
		{scriptWithMethodToInvoke.Invoke(methodYes, 0);}
	}
	
	public void ButtonNo()
	{
		StandartHide();
		if(scriptWithMethodToInvoke!=null)
		{scriptWithMethodToInvoke.Invoke(methodNo, 0);}
	}

	/// <summary>
	/// Unlike the yes and no handlers, this leaves the box open and passes the current toggle value
	/// as the message argument.
	/// </summary>
	public void ButtonOption()
	{
		if(scriptWithMethodToInvoke!=null)
		{scriptWithMethodToInvoke.SendMessage(methodOption, optionValue);}
	}

	[LocalizationTag]
	static IEnumerator LocalizationTags()
	{
		yield return IgUnit.GetNameTag ("ELDEDEX_Scout_2");
	}


	public void Awake()
	{
	}

}
