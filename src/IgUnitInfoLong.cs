using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QuataNor.Multiplayer;

public class IgUnitInfoLong : IgSingletonMonoBehaviour<IgUnitInfoLong> {

	public GameObject	parent;
	public IgSpeechBalloon ballon;
	public UIPanel panelScroll;
	public UIScrollList scroll;
	public GameObject prLogo;
	public GameObject	prDesc;
	public GameObject	prDescSmall;
	public GameObject	prButton;
	
	float width = 0;
	float height = 0;
		
	bool isShow = false;

	public bool IsShow { 
		get { return isShow; }
	}


	public bool IsCloseByButton { 
		get; 
		private set; 
	}
	
	private IgSkill skill;
	
	private bool filteredInput = false;
	
	public bool showWithDialog = false;
	bool bottomAnchor = false;

	public void	ShowBottomAnchored(Vector3 position, IgSkill sk, bool blocked) {
		bottomAnchor = true;
		Show (position, sk, blocked, true);
	}

	public void	StandartShow(Vector3 position, IgSkill sk, bool blocked, bool closeByButton) {
		bottomAnchor = false;
		Show(position, sk, blocked, false, closeByButton);
	}

	void	Show(Vector3 position, IgSkill sk, bool blocked, bool item, bool closeByButton = false) {
		if (sk == null)
			return;
		if (sk.owner != null && sk.owner.dead)
			return;
		if (!wasStarted)
			Start ();
        if (isShow)
            return;
		skill = sk;
        isShow = true;
		IsCloseByButton = closeByButton;
		ClearList ();

		width = scroll.viewableArea.x;
		height = 0;
		if (NeedSkillInfo (sk))
			AddSkillInfo (skill);
		if (item && skill.raw.item_character_level > 0 && IgUnitUpgradeHelper.levelsUpgradeMode)
			AddItemLevel (skill, skill.raw.item_character_level + 1);
		AddSkillDescription (skill);
		AddSkillTitle (skill);

		scroll.RepositionItemsImmediate ();
		height = scroll.ActualListSize;
		Reposition (position.x, position.y, position.z, bottomAnchor);

		ballon.SetText (" ");
		ballon.BringIn ();
		panelScroll.BringIn();
		
		if (UIManager.IsInstantiated && !blocked)
		{
			filteredInput = true;
			UIManager.instance.SetInputFilter(UimanagerInput);
		}

	}

	void	Reposition(float posX, float posY, float posZ, bool down = false) {
		if (!down) {
			if (posX >= 0)
				posX -= scroll.viewableArea.x / 2 + 130;
			else
				posX += scroll.viewableArea.x / 2 + 130;
		}
		posY += scroll.viewableArea.y / 2;
		parent.transform.position = new Vector3(posX , posY - (!down?height / 2 : 0), posZ - 2);
		
		IgSpeechBalloon.Parameters p;
		p.ballonMinHeight = height + 32;
		p.ballonMinWidth = width + 32;
		p.ballonMaxWidth = width + 32;
		p.ballonMaxNumberLines = 0;
		if (down) {
			p.localPos = new Vector2(0, -scroll.viewableArea.y / 2 - 16);
			p.method = IgSpeechBalloon.AnhcorMethod.BOTTOM_CENTER;
			if (scroll.Count >= 2) {
				SpriteText addButton = scroll.GetItem (1).gameObject.GetComponentInChildren<SpriteText> ();
				SpriteText basicAttackButton = IgGUIManager.GetComponent<SpriteText> (scroll.GetItem (scroll.Count - 2).gameObject);
				if(basicAttackButton!=null){
					basicAttackButton.SetAnchor (SpriteText.Anchor_Pos.Middle_Center);
					basicAttackButton.gameObject.transform.localPosition = Vector3.zero;
				}
			}
		}
		else if (posX <= 0) {
			p.localPos = new Vector2(-width / 2 - 16, -scroll.viewableArea.y / 2 + height / 2);
			p.method = IgSpeechBalloon.AnhcorMethod.MIDDLE_LEFT;
		} else  {
			p.localPos = new Vector2(width / 2 + 16, -scroll.viewableArea.y / 2 + height / 2);
			p.method = IgSpeechBalloon.AnhcorMethod.MIDDLE_RIGHT;
		}
		ballon.parameters = p;
	}

	void	AddSkillInfo(IgSkill skill) {
		if (skill == null)
			return;



		IgUnitUpgradeHelper skillHelper = CreateUpgradeHelper(skill);

		var elements = IgUnitInfo.InfoTypeButtonState.CreateElements(skill.owner, skillHelper, null, skill, true);
		if (elements == null)
			return;

		for (int i = elements.Count - 1; i >= 0; --i) {
			IgUnitInfo.InfoSkillButtonState element = elements[i];

            if (element.type == IgUnitInfo.InfoButtonSkill.S_CHILDSKILL)
            {
                IgSkill chs = IgUnitInfo.FindChildSkillById(skill.owner, element.id);

                if (chs != null)
                {
                    AddElement(prDescSmall, IgSkillDescription.GetSkillDescString(chs), string.Empty);
                }
            }
			if(element.type != IgUnitInfo.InfoButtonSkill.S_CHILDSKILL && !element.count.HasValue)
				AddElement(prDescSmall, IgLocalization.instance.GetString(IgUnitInfo.GetButtonDescTag(element.id)), string.Empty);

			switch (element.type) {
			case IgUnitInfo.InfoButtonSkill.S_DAMAGE:
				AddSkillChangeByEffectsInfo (skill, false);
				break;
			case IgUnitInfo.InfoButtonSkill.S_SPLASHDAMAGE:
				AddSkillChangeByEffectsInfo (skill, true);
				break;
			}
			string count = string.Empty;
			if (element.count.HasValue && element.count != 0)
				count = element.count.Value.ToString ();
			AddElement (prButton, IgLocalization.instance.GetString(element.tag), count);
		}
	}

	void	AddSkillChangeByEffectsInfo(IgSkill skill, bool splash) {
		if (skill.owner == null)
			return;

		IgCombat.SkillEffect[] effects = skill.owner.GetChangeDamageEffects (splash, skill.type, true);
		if (effects == null || effects.Length == 0)
			return;

		string valueName = !splash ? "target_damage" : "splash_damage";
		int value = !splash ? skill.target_damage : skill.splash_damage;

		string skDesc = IgLocalization.instance.GetString( !splash ? IgLocTag.EFFECT_MOD_DAMAGE : IgLocTag.EFFECT_MOD_SPLASH_DAMAGE);
		string ammoDesc = IgLocalization.instance.GetString(!splash ? IgLocTag.AMMUNITION_MOD_DAMAGE : IgLocTag.AMMUNITION_MOD_SPLASH_DAMAGE);
		int change = 0;
		foreach (IgCombat.SkillEffect e in effects) {
			IgExpression.VariablesDelegate f = delegate(string variableName) {return variableName.ToLower() == valueName ? (value + change) : 0;};
			int chDam = Mathf.RoundToInt(e.skill.GetDamageChangeExpression(!splash).Evaluate(f));
			if (chDam == 0)
				continue;
			string desc = null;
			if (!e.skill.IsAmmunitionEffect()) {
				if (IgDatabase.instance.SkillNeedEffectTags(e.skill.raw) )
				{
					string effDesc = IgLocalization.instance.GetString(IgUnitInfo.GetButtonNameEffectTag(e.skill.id));
					desc = string.Format(skDesc, effDesc, chDam.ToString());
				}
			} else {
				IgDatabase.Ammunition a = IgDatabase.instance.FindAmmunitionById(skill.owner.GetDescAmmunition(IgDatabase.Ammunition.AmmunitionType.WEAPON));
				if (a != null) {
					string ammodesc = IgLocalization.instance.GetString(IgDatabase.GetAmmunitionNameTag(a.id));
					desc = string.Format(ammoDesc, ammodesc, chDam.ToString());
				}
			}
			change += chDam;
			if (desc != null)
				AddElement(prDescSmall, desc, string.Empty);
		}
	}

	void	AddSkillDescription(IgSkill skill) {	
		AddElement(prDesc, IgSkillDescription.GetSkillDescString(skill), string.Empty);
	}

	void	AddSkillTitle(IgSkill skill) {
		AddElement(prLogo, IgSkillDescription.GetSkillNameString(skill), string.Empty);
	}

	void	AddItemLevel(IgSkill skill, int itemLevel) {
		AddElement (prButton, IgLocalization.instance.GetString(IgLocTag.GUI_REQUIRESLEVEL_ITEM), itemLevel.ToString ());
	}


	private class TextFields {
		public Component	prDescSmall = null;
		public Component	prButton = null;
		public Component	prDesc = null;
		public Component	prLogo = null;
	}

	void	AddElement(GameObject prefab, string _text, string _count) {
		var	go = gameObject.AddChild(prefab.transform);
		if (go == null)
			return;
		var element = go.GetComponentIfExist<UIListItemContainer>();
		if (element == null)
			return;

		SpriteText text = IgGUIManager.GetComponent<SpriteText>(go, "text");
		SpriteText counter = IgGUIManager.GetComponent<SpriteText>(go, "count");
		if (text != null)
			text.Text = _text;
		if (counter != null)
			counter.Text = _count;

		scroll.AddItem(element);
	}

	[LocalizationTag]
	IEnumerator LocalizationTags()
	{
		TextFields fields = new TextFields ();
		fields.prDescSmall = prDescSmall.GetComponentInChildren<SpriteText> ();
		fields.prButton = prButton.GetComponentInChildren<SpriteText> ();
		fields.prDesc = prDesc.GetComponentInChildren<SpriteText> ();
		fields.prLogo = prLogo.GetComponentInChildren<SpriteText> ();

		string[] skillsDesc = skill.raw.skills_desc;
		if (skillsDesc != null) {
			foreach (string str in skillsDesc)
				yield return new IgLocalizationTagInfo(new IgLocalizationTag(str),fields.prDescSmall);
		}

		IgDatabase.Stat	weapon = skill.raw.stat_weapon;
		if (weapon != null && !string.IsNullOrEmpty(weapon.desc))
			yield return new IgLocalizationTagInfo(weapon.desc, fields.prDescSmall);

		IgUnit channel = IgGame.instance.objectsBuilder.ownerUnit;
		if (channel != null) {
			var ammunitions = channel.GetDescAmmunitions ();
			if (ammunitions != null) {
				foreach (string ammunitionId in ammunitions) {
					IgDatabase.ShopItem shopItem = IgDatabase.instance.FindShopItemById (ammunitionId);
					IgDatabase.Ammunition ammo = IgDatabase.instance.FindAmmunitionById(ammunitionId);
					if (shopItem != null && !string.IsNullOrEmpty(shopItem.desc))
						yield return new IgLocalizationTagInfo(shopItem.desc, fields.prDescSmall);
					if (ammo != null && ammo.type == IgDatabase.Ammunition.AmmunitionType.BONUS) {
						IgDatabase.Stat stat = channel.GetStatInformationByASpecialAbility(ammo.bonus_stat_type);
						if (stat != null && IgSwitchTypeBonusStatType.BonusStatUsedByMission (ammo.bonus_stat_type) && !string.IsNullOrEmpty(stat.desc))
							yield return new IgLocalizationTagInfo(stat.desc, fields.prDescSmall);
					}
				}
			}
		}

		if (NeedSkillInfo(skill))
			yield return SkillLocalizationTags (skill, fields);
		else
			yield return SkillLocalizationTags (skill, fields);
	}

	static bool NeedSkillInfo(IgSkill	sk) {
		return sk.type ==  IgSkill.Type.Main || sk.type == IgSkill.Type.SecondaryA || 
			 sk.type == IgSkill.Type.SecondaryB || sk.type == IgSkill.Type.Mortal || sk.isResurrect;
	}

	static	SpriteText 	GetElementText(GameObject	go) {
		return go != null ? IgGUIManager.GetComponent<SpriteText> (go, "text") : null;
	}



	static IgUnitUpgradeHelper CreateUpgradeHelper (IgSkill skill) {
		
		IgUnitUpgradeHelper	skillHelper = null;
		if (skill != null && skill.owner != null) {
			var unitDesc = skill.owner.CloneDesc();
			var currentAncientLevel = unitDesc.NeedUpgradeByExp
				? IgMultiplayerHelper.CalculateCurrentLevel(unitDesc.exp, null)
				: -1;
			skillHelper = new IgUnitUpgradeHelper (skill.owner.parms.raw, skill.owner.GetUpgrades(), currentAncientLevel);
		}
		return skillHelper;
	}

	static IEnumerator SkillLocalizationTags (IgSkill skill, TextFields	fields) {
		if (skill == null)
			yield break;

		if (NeedSkillInfo (skill) && skill.owner != null) {


			IgUnitUpgradeHelper	skillHelper = CreateUpgradeHelper(skill);

			var elements = IgUnitInfo.InfoTypeButtonState.CreateElements(skill.owner, skillHelper, null, skill, true);
			if (elements != null) {
				for (int i = elements.Count -1; i>=0; --i) {
					IgUnitInfo.InfoSkillButtonState element = elements[i];

	                if (element.type == IgUnitInfo.InfoButtonSkill.S_CHILDSKILL)
	                {
	                    IgSkill chs = IgUnitInfo.FindChildSkillById(skill.owner, element.id);
	                    yield return IgSkillDescription.GetSkillLocalizationTag(chs, fields.prDescSmall);
	                }

					if(element.type != IgUnitInfo.InfoButtonSkill.S_CHILDSKILL && !element.count.HasValue)
						yield return new IgLocalizationTagInfo(IgUnitInfo.GetButtonDescTag(element.id), fields.prDescSmall);
					yield return new IgLocalizationTagInfo(element.tag, fields.prButton);
				}
			}

		}

		yield return IgSkillDescription.GetSkillLocalizationTag (skill, fields.prDesc);
		yield return new IgLocalizationTagInfo(IgSkillDescription.GetSkillNameTag(skill), fields.prLogo);
	}

	void ClearList()
	{
		if (IgGUIManager.isInstantiated) {
			for (int rCount = scroll.Count - 1; rCount >= 0; --rCount)
			{
				IUIListObject rObj = scroll.GetItem(rCount);
				scroll.RemoveItem(rCount, false);
				IgGUIManager.instance.DestroyGameObject(rObj.gameObject);
			}
		} else {
			scroll.ClearList (true);
		}
	}
	
	public void StandartHide() {
		if (!isShow)
			return;
        isShow = false;
		ballon.Dismiss();
		panelScroll.Dismiss ();
		if (UIManager.IsInstantiated && filteredInput)
        {
			UIManager.instance.RemoveInputFilter();
		}
	}

	bool wasStarted = false;
	void	Start()
	{
		if (wasStarted)
			return;

		wasStarted = true;
		isShow = false;
		ballon.DismissImmediate();
		panelScroll.DismissImmediate ();
	}


	private bool UimanagerInput(POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS && isShow) {
			StandartHide();
		}
		return true;
	}

	public override void OnDestroy()
	{
		if (UIManager.IsInstantiated && filteredInput)
		{
			UIManager.instance.RemoveInputFilter();
		}

		base.OnDestroy();
	}



	void	LateUpdate() {
		if (isShow && skill == null || 
			isShow && ((skill.owner != null && skill.owner.dead)
			|| (IgUnitInfoScene.isInstantiated && IgUnitInfoScene.instance.isActive)
			|| (IsCloseByButton && !IgInputManager.instance.GetPressedKey().isEmpty))) {
			StandartHide();
		}
	}
}
