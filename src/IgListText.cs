/*
 * Splits a text into pages and shows them in a scroll list, one list item per page, with a
 * centered row of page indicator toggles. Start runs once, and only after the GUI manager exists.
 * It registers the list, hooks snap, input and scroll delegates, and builds a hidden SpriteText
 * that is used only to measure line wrapping. SetString splits the text into parts, wraps each
 * part through that measuring text, puts color tags back, groups lines into pages, and grows or
 * shrinks the items and indicators to match. A snap lights the matching indicator, and a tap on
 * the list moves to the next page.
 */
using UnityEngine;
using System.Collections.Generic;

public class IgListText : MonoBehaviour
{
	public Color color = Color.white;
	public IgGUIManager.CLICKS soundScroll = IgGUIManager.CLICKS.SLIDER3;
	
	public string Text
	{
		get; private set;
	}
	
	public UIScrollList list;
	
	public int stringsInHeinht = 5;
	public GameObject prefabContainer;
	public GameObject prefabPunct;
	public UIPanel punctContainer;
	
	public GameObject arrowPrefab;
	public int interval;
	
	private List<TextContainer> alltext;
	public List<UIStateToggleBtn> puncts;
	private SpriteText devText;

	private bool wasStarted;
	
	private void Start()
	{
		// SetString may call Start before Unity does, so the flag keeps setup single. If the GUI
		// manager is not yet there, nothing is set up and SetString returns without effect.
		if(wasStarted || !IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated) return;
		wasStarted = true;
		
		punctContainer.Start();//нужно для того чтобы добавился контейнер
		
		IgSingletonMonoBehaviour<IgGUIManager>.instance.AddScroll(list);
		
		alltext = new List<TextContainer>();
		puncts = new List<UIStateToggleBtn>();
		
		//Initial list
		list.AddItemSnappedDelegate(SnappedFunction);
		list.AddInputDelegate(ClickListFunction);
		
		list.scrollPosChanged += MovingScroll;
		
		//Clone
		var obj = Radical.AddChild(gameObject, prefabContainer.transform);
		// A throwaway page instance is made only to take its first SpriteText, inactive ones
		// included, as a template. The instance is destroyed at the end of Start.
		var dtext = obj.GetComponentsInChildren<SpriteText>(true)[0];
		
		//Clone
		var clone2 = Radical.AddChild(gameObject, dtext.gameObject.transform);
		// The measuring clone sits at z 10 and is made non-renderable, so it can hold text without
		// being seen.
		clone2.transform.localPosition = new Vector3(0, 0, 10);
		clone2.SetRenderableRecursively(false);
		//Get text link
		devText = clone2.GetComponentInChildrenSafe<SpriteText>();

		IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(obj);
	}
	
	public void SetString(string txt)
	{
		if (!wasStarted)
		{
			Start();
			if (!wasStarted) return;
		}
		
		Text = txt;
		// A literal backslash-e pair in the input becomes a real newline before the split at
		// "/br". Empty parts such as those from "/br/br" are dropped.
		txt = txt.Replace("\\e","\n");
		
		// /br - page break, \e - new line
		
		var strs = txt.Split(new[] { "/br" }, System.StringSplitOptions.RemoveEmptyEntries);
		
		//Make tabs
		var finalstrs = new List<string>();
		string[] str;
		int i;
		
		//Get all texts
		for(int a = 0 ; a < strs.Length; a ++)
		{
			str = strs[a].Split('\n');
			string s = string.Empty;
			// Every line in a part gets a leading tab, and the newlines between lines are kept.
			for(i = 0; i < str.Length; i++)
			{
				//Add /t
				s += '\t' + str[i];
				if(i != str.Length - 1) s += '\n';
			}
			
			using(new TemporaryActivate(devText.gameObject))
				devText.Text = s;
			var lines = devText.Lines;
			
			// If no lines come back, the whole text counts as one line, and an empty one becomes a
			// space so the page still has content.
			if(lines == null || lines.Length == 0)
			{
				lines = new[] { devText.Text };
				if(string.IsNullOrEmpty(lines[0]))
					lines[0] = " ";			
			}
			
			ReanimateColors(lines, devText.cols_r, devText.colorInserts_r, devText.color);
			
			// Lines are grouped into pages of stringsInHeinht. For example, 5 per page and 12
			// lines give pages of 5, 5 and 2. Each part adds at least one page, because the last
			// group is added after the loop.
			int cc = 0;
			string current = string.Empty;
			
			//Make punkts
			for(i = 0; i < lines.Length; i++)
				if(cc < stringsInHeinht)
				{
					cc ++;
					current += lines[i] + '\n';
				}
				else
				{
					finalstrs.Add(current);
					cc = 1;
					current = lines[i] + '\n';
				}
			
			finalstrs.Add(current);

		}
		
		//Remove unused
		var cam = punctContainer.Container;
		// Indicators are taken off the panel container here and added back once they are
		// repositioned below.
		if(cam != null)
			for(i = 0; i < puncts.Count; i++)
				UIPanel.RemoveSubjects(cam, puncts[i].gameObject);
		
		var len = finalstrs.Count;
		
		// Surplus pages are removed from the end of the text containers, list items and indicators
		// together, so the three lists stay aligned by index.
		if(alltext.Count > len)
			for(int count = alltext.Count, k = len; k < count; k++)
			{
				alltext.RemoveAt(alltext.Count - 1);
				list.RemoveItem(list.Count - 1, true);
				Destroy(puncts[puncts.Count - 1].gameObject);
				puncts.RemoveAt(puncts.Count - 1);
			}
		
		//Add new
		if(alltext.Count < len)
		for(i = alltext.Count; i < len; i++)
		{
			alltext.Add(new TextContainer());	
			list.AddItem(alltext[i].Initial(Radical.AddChild(gameObject, prefabContainer.transform)));		

			//punctuation
			puncts.Add(Radical.AddChild(punctContainer.gameObject, prefabPunct.transform).
						GetComponent<UIStateToggleBtn>());
			puncts[i].SetInputDelegate(ClicPunctFunction);
		}
			
		//Update
		var offset = (len - 1) * interval;
		for(i = 0; i < len; i++)
		{
			alltext[i].SetInfo(finalstrs[i], color);
			// Indicators are centered on zero with integer math. With 3 pages and interval 20,
			// offset is 40 and x is -20, 0, 20. With 2 pages and interval 15, x is -7 and 8.
			puncts[i].transform.localPosition = new Vector3(-offset/2 + i * interval,0,-0.5f);
			puncts[i].gameObject.name = i.ToString();
			//Hide 1 punct
			puncts[i].gameObject.SetRenderableRecursively(len > 1);
			if(cam != null)
				UIPanel.AddSubjects(cam, puncts[i].gameObject);
		}
		
		// stopSound is set around the jump to the first page so MovingScroll plays no click for
		// it.
		stopSound = true;
		//Scroll on top
		if(list.Count > 0)
		{
			list.ScrollToItem(0,0);
			list.LateUpdate();
		}
		stopSound = false;
		
		//Off/On scroll
		list.TouchScroll = len > 1;
		
	}
	
	/// <summary>
	/// colorInserts holds character positions counted across all lines, matched in array order
	/// against a running counter, and colors holds the color to insert at each. At each match a tag
	/// is spliced into the current line. When the counter passes a line's end, that line gets a
	/// leading tag for the color in effect at its start (dc for the first line), so each wrapped
	/// line carries its own color.
	/// </summary>
	private void ReanimateColors(string[] lines, Color[] colors, int[] colorInserts, Color dc)
	{		
		if(lines == null || lines.Length == 0 || colors == null || colors.Length == 0 ||
			colorInserts == null || colorInserts.Length == 0) return;

		int iter_c = 0;
		int iter_s = 0;
		int cline = 0;
		var col = dc;
		
		for(int i = 0; i <= colorInserts[colorInserts.Length - 1]; i++)
		{			
			if(i == colorInserts[iter_c])
			{
				var line = lines[cline];
				var start = iter_s <= 0 ? string.Empty : line.Substring(0, iter_s);
				var s_col = ColorToColorTag(colors[iter_c]);
				var end = iter_s >= line.Length ? string.Empty : line.Substring(iter_s,line.Length - iter_s);
				
				lines[cline] = start + s_col + end;
				// Skips past the inserted tag: "[#" plus six hex digits plus "]" makes 9
				// characters.
				iter_s += 9;
				
				iter_c ++;
			}
			
			//New line
			if(iter_s >= lines[cline].Length)
			{
				iter_s = 0;
				lines[cline] = ColorToColorTag(col) + lines[cline];
				if(iter_c > 0) col = colors[iter_c - 1];
				cline ++;
			}
			else
				iter_s ++;
		}
	}
	
	private string ColorToColorTag(Color c)
	{
		return "[#" + FloatToHex(c.r) + FloatToHex(c.g) + FloatToHex(c.b) + "]";
	}
	
	//Get two-digit hex code
	private string FloatToHex(float f)
	{
		// For f = 0.3, RoundToInt(76.8) is 77, which gives high digit 77/16 = 4 and low digit
		// 77%16 = 13, so "4D". Values at or below float.Epsilon give "00", and a high digit above
		// 15 is shown as F.
		var tint = 0;
		string str = string.Empty;
		string str2 = string.Empty;
		
		if(f>float.Epsilon)
			tint = (Mathf.RoundToInt(f * 256))/16;		
		var Hex = tint;
		if(Hex == 10)
			str = "A";
		if(Hex == 11)
			str = "B";
		if(Hex == 12)
			str = "C";
		if(Hex == 13)
			str = "D";
		if(Hex == 14)
			str = "E";
		if(Hex>=15)
			str = "F";
		if(Hex < 10)
			str = Hex.ToString();
	
		tint = 0;
		if(f>float.Epsilon)
		{
			tint = (Mathf.RoundToInt(f * 256)) % 16;
			if(tint == 0)
				tint = 16;
		}
		Hex = tint;

		if (Hex == 10)
				str2 = "A";
			if (Hex == 11)
				str2 = "B";
			if (Hex == 12)
				str2 = "C";
			if (Hex == 13)
				str2 = "D";
			if (Hex == 14)
				str2 = "E";
			if (Hex >= 15)
				str2 = "F";
			
			if (Hex < 10)
				str2 = Hex.ToString();

		return str + str2;
	}
	
	/// <summary>
	/// The indicator whose index equals the snapped item's index is set to "tap", and all others to
	/// "untap". For the others the animation is moved to its end before it plays.
	/// </summary>
	private void SnappedFunction(IUIListObject item)
	{
		for(int i = 0; i < puncts.Count; i++)
		{
			if(i == item.Index)  
			{
				puncts[i].SetToggleState("tap");
				if(puncts[i].gameObject.animation != null)
					puncts[i].gameObject.animation.Play();
			}
			else
			{
				puncts[i].SetToggleState("untap");
				if(puncts[i].gameObject.animation != null)
				{
					puncts[i].gameObject.SetEndOfAnimation();
					puncts[i].gameObject.animation.Play();
				}
			}
		}
	}
	
	private bool stopSound;
	
	private void MovingScroll()
	{
		// Plays the scroll click only while the object is active and outside SetString's jump to
		// the first page.
		if(!gameObject.IsActiveSafe() || stopSound) return;
		
		if(soundScroll != IgGUIManager.CLICKS.NONE)
			IgSingletonMonoBehaviour<IgGUIManager>.instance.PlaySoundClick(soundScroll, false);
	}
	
	private void ClicPunctFunction(ref POINTER_INFO ptr)
	{
	}
	
	private void ClickListFunction(ref POINTER_INFO ptr)
	{
		//Only when there are several pages
		if(puncts == null || puncts.Count < 2) return;
		//Check buttons
		if(IgSingletonMonoBehaviour<IgGUIManager>.instance.IsButtonClick(IgGUIManager.sinvokes, ref ptr, list, false))
		{
			// Advances from the page whose indicator is "tap" and wraps to the start. With 3
			// pages, a tap on page 1 goes to 2, and page 2 or no tapped page goes to 0.
			var i = puncts.FindIndex(obj => obj.StateName == "tap");
			if(i < 0 || i >= puncts.Count-1) i = 0;
			else i++;
			
			//Change page on next	
			list.ScrollToItem(i, 0.5f);
		}
	}
	
	/// <summary>
	/// Holds one page item. Initial keeps the last child SpriteText named "_text" and returns the
	/// UIListItemContainer that is added to the list.
	/// </summary>
	public class TextContainer
	{
		private UIListItemContainer cont;
		private SpriteText text;
		private GameObject obj;

		public UIListItemContainer Initial(GameObject o)
		{
			obj = o;
			var mm = obj.GetComponentsInChildren<SpriteText>(true);
			
			for(int i = 0; i < mm.Length; i++)
				switch(mm[i].gameObject.name)
				{
				case "_text": text = mm[i]; break;
				}
			
			cont = obj.GetComponent<UIListItemContainer>();
			return cont;
		}
		
		/// <summary>
		/// Only the text is set; the color argument is not applied.
		/// </summary>
		public void SetInfo(string ss, Color c)
		{
			text.Text = ss;
		}
	}
}
