/*
 * Shows the credits screen. Rows are built once from the credits JSON resource. Each row is cloned
 * from a style template and given the color, anchor, alignment, size and localized text its record
 * asks for. Showing brings in the back panel, and once it is in, a coroutine keeps scrolling the
 * list to its end. Hiding dismisses the panel; on dismissal the coroutine is stopped, the list
 * returns to the top and HideCreditsCallBack runs. Seeing the last row completes an achievement,
 * and a second iterator hands each record's tag to localization.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class IgCredits : IgSingletonMonoBehaviour<IgCredits>
{
	public IgGUIInputHelper backBnt = null;
	public UIScrollList list = null;
	public UIPanel backPanel = null;
	public UIPanel[] otherPanels;
	public UIListItemContainer[] allStyles = new UIListItemContainer[0];
	
	public float oneTime = 0.75f;
	
	bool wasStarted;
	
	public Action HideCreditsCallBack;
	
	
	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;

		AddCredits();

		//инициализация пушей
		backBnt.Clicked += HideCredits;
		list.scrollPosChanged += CheckAchievement;
		
		backPanel.DismissImmediate();
		IgGUIManager.SetStatePanels(otherPanels, false, true);
	}
	
	
	public void ShowCredits()
	{
		if (!wasStarted)
			Start();

		backPanel.onBroughtIn += StartCor;
		backPanel.BringIn();
		IgGUIManager.SetStatePanels(otherPanels, true, false);
	}
	
	void StartCor()
	{
			StartCoroutine(Scroll());

	}

	/// <summary>
	/// The stop, rewind and callback wait for onDismissed, so scrolling continues while the panel
	/// animates out.
	/// </summary>
	public void HideCredits()
	{
		if (HideCreditsCallBack != null)
			backPanel.onDismissed += HideCreditsCallBack;

		backPanel.onDismissed += StopAllCoroutines;
		backPanel.onDismissed += ScrollToBegin;
		backPanel.Dismiss();

		IgGUIManager.SetStatePanels(otherPanels, false, false);
	}

	void ScrollToBegin ()
	{
		list.ScrollListTo(0);
	}
	
	void AddCredits()
	{
		string textAsset = IgUtils.LoadTextResource(IgDatabase.credits_path_data);
		ArrayList arr = (ArrayList)MiniJSON.jsonDecode(textAsset);
		
		list.ClearList(true);
		
		StopAllCoroutines();
		
		for (int i = 0; i < arr.Count; i++)
		{
			Hashtable obj = arr[i] as Hashtable;
			
			string condition = obj["condition"] as string;
			// Records whose condition fails CheckDefines are left out, so the list holds only rows
			// enabled for this build.
			if (IgBuildSettings.CheckDefines(condition, true) == false) continue;
			
			list.AddItem(CreateRow(obj));
		}	
	}

	int FindStyleId (string id)
	{
		for (int i = 0; i < allStyles.Length; i++) 
		{
			// Only the object name is upper-cased, so a style id must already be upper case in the
			// data to match. An unknown id falls back to template 0.
			if (allStyles [i].gameObject.name.ToUpper() == id)
				return i;
		}
		return 0;
	}
	
	UIListItemContainer CreateRow(Hashtable sett)
	{
		UIListItemContainer style = allStyles[FindStyleId(sett["style"].ToString())];
		
		GameObject obj = Radical.AddChild(gameObject, style.transform);
		SpriteText text = obj.GetComponentInChildren<SpriteText>();
		IgLocalized loc = obj.GetComponentInChildren<IgLocalized>();
		UIListItemContainer container = obj.GetComponent<UIListItemContainer>();
		
		if (text != null)
		{
			string color = sett["color_hex"].ToString();
			int tempTextColor = 0;
			// The hex string is read as RRGGBB and split by division: "FF8000" is 16744448, giving
			// red 16744448/65536 = 255, green (16744448/256)%256 = 128 and blue 0. An empty string
			// leaves 0, which is black.
			if (!string.IsNullOrEmpty(color))
				tempTextColor = int.Parse(color, System.Globalization.NumberStyles.HexNumber);
			
			text.SetColor(
				new Color((float)(tempTextColor / (256 * 256)) / 255f,
			          (float)((tempTextColor / 256) % 256) / 255f,
			          (float)(tempTextColor % 256) / 255f,
			          1f)
			);
			string nowSetStr = sett["anchor"].ToString();
			tempTextColor = IgUtils.ParseInt(nowSetStr);
			switch (tempTextColor)
			{
			case 0:
				text.SetAnchor(SpriteText.Anchor_Pos.Middle_Center );
				break;
			// Left and right anchors also shift the text by half the container width, so it sits
			// at that edge of the row.
			case 1:
				text.SetAnchor(SpriteText.Anchor_Pos.Middle_Left  );
				text.gameObject.transform.localPosition -= new Vector3(container.width / 2, 0, 0);
				break;
			case 2:
				text.SetAnchor(SpriteText.Anchor_Pos.Middle_Right  );
				text.gameObject.transform.localPosition += new Vector3(container.width / 2, 0, 0);
				break;
			}
			nowSetStr = sett["align"].ToString();
			tempTextColor = IgUtils.ParseInt(nowSetStr);
			switch (tempTextColor)
			{
			case 0:
				text.SetAlignment(SpriteText.Alignment_Type.Center );
				break;
			case 1:
				text.SetAlignment(SpriteText.Alignment_Type.Left  );
				break;
			case 2:
				text.SetAlignment(SpriteText.Alignment_Type.Right );
				break;
			}

			string setting = "size";
			// Mobile GUI mode takes the size_mobile field instead of size.
			if (IgGameOptions.i.IsMobileGUIMode)
			{
				setting = "size_mobile";
			}
			string tempSetStr = sett[setting].ToString();
			tempTextColor = IgUtils.ParseInt(tempSetStr);
			text.SetCharacterSize((float)tempTextColor);
		}
		if (loc != null)
		{
			loc.Localize(new IgLocalizationTag(sett["tag"].ToString()));
		}
		
		
		return container;
	}

	/// <summary>
	/// Runs until StopAllCoroutines. A full pass takes oneTime per row: 0.75 × 20 rows = 15 s. Each
	/// second, a list still scrolling is left alone. If the last row is active and visible, it
	/// waits 3 s and restarts from the top. Otherwise it resumes with time for the rows left: at
	/// ScrollPosition 0.6 with 20 rows, (int)(20 × 0.4) = 8 rows take 6 s.
	/// </summary>
	private IEnumerator Scroll()
	{
		ScrollToBegin();
		list.ScrollToItem(list.Count - 1, oneTime * list.Count);

		while (true)
		{
			yield return new WaitForSeconds(1);

			if (list.IsScrolling)
				continue;

			UIListItemContainer item = list.GetItem(list.Count - 1) as UIListItemContainer;
			if (Util.IsActiveSafe(item.gameObject))
			{
				if (item.ClipRect.height > 0.001f)
				{
					yield return new WaitForSeconds (3);
					
					ScrollToBegin();
					list.ScrollToItem(list.Count - 1, oneTime * list.Count);
				}
				else
				{
					list.ScrollToItem(list.Count - 1, oneTime * (int)(list.Count * (1 - list.ScrollPosition)));
				}
			}
			else
			{
				list.ScrollToItem(list.Count - 1, oneTime * (int)(list.Count * (1 - list.ScrollPosition)));
			} 
		}

	}

	/// <summary>
	/// Runs on each scroll change and completes the achievement once the last row is active.
	/// </summary>
	void CheckAchievement()
	{
		if (list.Count <= 0)
			return;

		if (Util.IsActiveSafe(((IUIObject)list.GetItem(list.Count - 1)).gameObject))
			IgAchievements.IgEventAchievement.Complete();
	}
	
	#region Runtime localization tags

	[LocalizationTag]
	private IEnumerator LocalizationTags()
	{
		string textAsset = IgUtils.LoadTextResource(IgDatabase.credits_path_data);
		ArrayList creditsData = (ArrayList)MiniJSON.jsonDecode(textAsset);

		for (int i = 0; i < creditsData.Count; i++)
		{
			Hashtable element = (Hashtable)creditsData[i];
			if (element == null) continue;

			string tag      = element["tag"].ToString();
			if (string.IsNullOrEmpty(tag)) continue;

			string size     = element["size"].ToString();
			string style    = element["style"].ToString();

			SpriteText tt = null;

			GameObject obj = allStyles[FindStyleId(style)].gameObject;
			if (obj != null)
			{
				tt = obj.GetComponentInChildren<SpriteText>();
				if (tt != null)
				{
					tt.characterSize = IgUtils.ParseInt(size);
				}
			}

			yield return new IgLocalizationTagInfo(new IgLocalizationTag(tag), new Component[]{tt});
		}
	}
	
	#endregion Runtime localization tags
}
