/*
 * Builds a scrolling screen of every challenge: one button per current challenge, then one per
 * completed challenge. Below the tapped button it inserts a single shared description item. Start
 * runs once, lazily from ShowChallengeList; it creates the items from prefabs, registers the list
 * with IgGUIManager and dismisses the panels. Each button's click reaches the screen's
 * ClickFunction, which ignores taps while the list scrolls, marks the matching button as tapped
 * and moves the description item through ChallengeInfoBtn.SetInfo. Hiding deselects everything
 * before the panels are dismissed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Класс экрана списка челленджей.
/// </summary>
public class IgChallengeList : MonoBehaviour
{
    /// <summary>
    /// Carries the tapped challenge's id and its list index, or an empty string and -1 to deselect.
    /// </summary>
    public delegate void ClickChallengeButtonDelegate(string id, int ind);

    /// <summary>
    /// Скроллинг лист.
    /// </summary>
    public UIScrollList list;
    
    /// <summary>
    /// Панели списка.
    /// </summary>
    public UIPanel[] panels;
    
    /// <summary>
    /// Префаб челленджа.
    /// </summary>
    public GameObject challBtnPref;
    
    /// <summary>
    /// Префаб подменю.
    /// </summary>
    public GameObject challInfoPref;

    /// <summary>
    /// Максимальный размер списка.
    /// </summary>
    public int maxListSize = 5;

    /// <summary>
    /// Размер подменю.
    /// </summary>
    public int infoSize = 3;

    /// <summary>
    /// Класс кнопки челленджа.
    /// </summary>
    class ChallengeBtn
    {
        private UIStateToggleBtn btn;
        public IgLocalized loc;
        private PackedSprite mod;
        public ClickChallengeButtonDelegate del;
        private string id;

        private UIListItemContainer cont;

        /// <summary>
        /// Id челленджа.
        /// </summary>
        public string Id { get { return id; } }

        /// <summary>
        /// Делегат для клика.
        /// </summary>
        private void ClickFunction(ref POINTER_INFO ptr)
        {
            // Only TAP and RELEASE events count, and buttons with no delegate or id ignore clicks.
            if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP && ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
                return;
            if (del == null)
                return;
            if (string.IsNullOrEmpty(id))
                return;
            // An untapped button selects its challenge at its container's current list Index. A
            // button in any other state sends the deselect pair instead.
            if (btn.StateName == "untap")
            {
                del(id, cont.Index);
                
            }
            else
            {
                del(string.Empty, -1);
            }
        }

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="obj">Префаб челленджа.</param>
        public UIListItemContainer Initial(GameObject obj)
        {
            // For each type, this takes the first component found in the instance, inactive
            // children included. The prefab therefore needs at least one of each, or the indexing
            // fails.
            btn = obj.GetComponentsInChildren<UIStateToggleBtn>(true)[0];
            btn.AddInputDelegate(ClickFunction);
            loc = obj.GetComponentsInChildren<IgLocalized>(true)[0];
            mod = obj.GetComponentsInChildren<PackedSprite>(true)[0];
            cont = obj.GetComponentsInChildren<UIListItemContainer>(true)[0];
            return cont;
        }
        
        /// <summary>
        /// Установить информацию челленджа.
        /// </summary>
        /// <param name="_id">Id челленджа.</param>
        /// <param name="cur">Текущий, либо нет.</param>
        public void SetInfo(string _id, bool cur)
        {
            // The state and size changes run inside a TemporaryActivate scope on mod's GameObject,
            // which ends with the using block.
            using(new TemporaryActivate(mod.gameObject))
            {
	            if (cur)
	            {
	                mod.SetState(mod.GetStateIndex("current"));
	            }
	            else
	            {
	                mod.SetState(mod.GetStateIndex("complete"));
	            }
                // Without a texture, x and y stay at 1 and the ratio uses the raw UV size.
                float x = 1f;
                float y = 1f;
                if (mod.renderer != null && mod.renderer.sharedMaterial != null && mod.renderer.sharedMaterial.mainTexture != null)
                {
                    x = mod.renderer.sharedMaterial.mainTexture.width;
                    y = mod.renderer.sharedMaterial.mainTexture.height;
                }

				// k is the first frame's height-to-width ratio in texture pixels. UVs of 0.5 wide
				// by 0.25 high on a 256x256 texture give 64/128 = 0.5, so the width becomes twice
				// the kept height.
				float k = mod.States[mod.GetStateIndex((cur?"current":"complete"))].spriteFrames[0].uvs.height * y / (mod.States[mod.GetStateIndex((cur? "current" : "complete"))].spriteFrames[0].uvs.width * x);
				mod.SetSize(mod.height/k, mod.height);
            }

            id = _id;
            
            loc.Localize(IgChallengeInfo.IdToName(id));
            
            // Every freshly filled button starts untapped.
            btn.SetToggleState("untap");
        }

        /// <summary>
        /// Установка клика кнопки.
        /// </summary>
        /// <param name="tap">Если true, нажата.</param>
        public void SetTap(bool tap)
        {
            if (tap)
            {
                btn.SetToggleState("tap");
            }
            else
            {
                btn.SetToggleState("untap");
            }
        }
    }

    /// <summary>
    /// A single list item, created once and reused, that shows the description of the selected
    /// challenge.
    /// </summary>
    class ChallengeInfoBtn
    {
        private string id;
        private UIPanel panel;
        private GameObject obj;
        private SpriteText desc;
        private UIListItemContainer cont;
        private UIStateToggleBtn btn;
        private UIScrollList slist;

        public ClickChallengeButtonDelegate del;

        /// <summary>
        /// With maxListSize, this sets when touch scrolling turns on. The description item counts
        /// as infoSize rows.
        /// </summary>
        public int maxListSize;
        public int infoSize;

        /// <summary>
        /// True while cont is inserted into the scroll list.
        /// </summary>
        private bool isActive;

        public void Initial(GameObject _obj, UIScrollList _slist, int lsi, int isi)
        {
            obj = _obj;
            slist = _slist;
            infoSize = isi;
            maxListSize = lsi;

            panel = obj.GetComponentsInChildren<UIPanel>(true)[0];
            btn = obj.GetComponentsInChildren<UIStateToggleBtn>(true)[0];
            btn.AddInputDelegate(ClickFunction);
            cont = obj.GetComponentsInChildren<UIListItemContainer>(true)[0];
            desc = obj.GetComponentsInChildren<SpriteText>(true)[0];

            // The item starts dismissed, hidden and outside the list, and stays so until the first
            // selection.
            panel.DismissImmediate();
            obj.SetRenderableRecursively(false);

            isActive = false;
        }

        public void SetInfo(int pos, string _id)
        {
            id = _id;
            desc.Text = IgLocalization.instance.GetString(IgChallengeInfo.IdToDesc(id));

            // The item is removed before it is reinserted. If its old index was above the target,
            // the target moves up by one: with the item at 2 and a tap at 4, pos becomes 3 and the
            // item goes back in at 4.
            if (isActive)
            {
                if (cont.Index < pos)
                {
                    pos--;
                }
                slist.RemoveItem(cont.Index, false);
            }

            // A negative pos hides the item, and scrolling then depends only on the button count.
            if (pos < 0)
            {
                panel.DismissImmediate();
                obj.SetRenderableRecursively(false);
                isActive = false;
                slist.TouchScroll = slist.Count >= maxListSize;
            }
            else
            {
                isActive = true;

                slist.InsertItem(cont, pos + 1);
                // For example, with maxListSize 5 and infoSize 3, three buttons plus the item give
                // 4 + 3 = 7 > 5, so scrolling turns on.
                slist.TouchScroll = slist.Count + infoSize > maxListSize;

                obj.SetRenderableRecursively(true);
                panel.BringIn();
            }
        }

        private void ClickFunction(ref POINTER_INFO ptr)
        {
            if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP && ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
                return;
            if (del == null)
                return;
            // Tapping the description deselects the current challenge.
            del(string.Empty, -1);
        }
    }

    private bool wasStarted = false;

    ChallengeInfoBtn infoBtn;

    private bool isShow = false;

    /// <summary>
    /// Включить список.
    /// </summary>
    public void Start()
    {
        if (wasStarted)
        {
            return;
        }
        wasStarted = true;

        // Registering the list lets IgGUIManager.IsScrollingList report drags on it, which
        // ClickFunction checks.
        IgGUIManager.instance.AddScroll(list);

        // The profile's challenge lists are refreshed before they are read below.
        IgChallengesManager.instance.UpdateProfileChallengesList();


        allBtns = new List<ChallengeBtn>();
        IgPlayerProfile profile = IgPlayerProfile.instance;

        foreach (IgPlayerProfile.Challenge c in profile.currentChallenges)
        {
            ChallengeBtn cb = new ChallengeBtn();
            list.AddItem(cb.Initial(Radical.AddChild(gameObject, challBtnPref.transform)));
            cb.SetInfo(c.id, true);
            cb.SetTap(false);
            cb.del = ClickFunction;
            allBtns.Add(cb);
        }
        foreach (IgPlayerProfile.Challenge c in profile.completeChallenges)
        {
            ChallengeBtn cb = new ChallengeBtn();
            list.AddItem(cb.Initial(Radical.AddChild(gameObject, challBtnPref.transform)));
            cb.SetInfo(c.id, false);
            cb.SetTap(false);
            cb.del = ClickFunction;
            allBtns.Add(cb);
        }

        // Touch scrolling starts from the button count alone, because the description item is not
        // inserted yet.
        list.TouchScroll = list.Count >= maxListSize;

        infoBtn = new ChallengeInfoBtn();
        // The description item is created after the buttons but stays out of the list until a
        // selection.
        infoBtn.Initial(Radical.AddChild(gameObject, challInfoPref.transform), list, maxListSize, infoSize);
        infoBtn.del = ClickFunction;

        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].DismissImmediate();
        }
    }

    /// <summary>
    /// Установить активное/пассивное состояние кнопки.
    /// </summary>
    /// <param name="id">Id челленджа.</param>
    /// <param name="pos">Позиция челленджа, если есть подменю, включить.</param>
    void ClickFunction(string id, int pos)
    {
        // Taps that arrive while the list is scrolling are dropped, so a drag does not select a
        // challenge.
        if (IgGUIManager.instance.IsScrollingList())
        {
            return;
        }

        for (int i = 0; i < allBtns.Count; i++)
        {
            allBtns[i].SetTap(id == allBtns[i].Id);
        }

        // A pos of -1 removes and hides the description item.
        infoBtn.SetInfo(pos, id);
    }

    List<ChallengeBtn> allBtns;

    /// <summary>
    /// Активен ли слайдер?
    /// </summary>
    public bool IsShow
    {
        get { return isShow; }
    }

    /// <summary>
    /// Включить слайдер.
    /// </summary>
    public void ShowChallengeList()
    {
        if (!wasStarted)
        {
            Start();
        }
        isShow = true;

        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].BringIn();
        }
    }

    /// <summary>
    /// Скрыть слайдер.
    /// </summary>
    public void HideChellengeList()
    {
        isShow = false;

        // Clears the selection so the next show starts collapsed. This has no effect if the list
        // is scrolling at that moment, because ClickFunction returns early then.
        ClickFunction(string.Empty, -1);

        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].Dismiss();
        }
    }
}
