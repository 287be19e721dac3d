/*
 * Shows one unit's details: localized name and description, experience, and up to eight stat rows,
 * each a base value plus a colored bonus. SetInfo returns early when the unit equals the last one
 * shown, unless the UI language changed. Otherwise it refreshes at once or hands the refresh to a
 * panel selector as a callback. SetInfoImpl builds a temporary IgUnit to read final values,
 * compares them with the raw stat, and destroys the unit afterwards. Static helpers build the
 * localization tags and zone icon ids.
 */
using System;
using UI4;
using UnityEngine;
using UnityEngine.UI;

namespace QuataNor.UI
{
	public class IgTeamMemberInfo : MonoBehaviour
	{
		[Serializable]
		[ComponentsAllToGet]
		public class InfoElement : IgPrefabClassConstructor
		{
			[SerializeField]
			private GameObject parent = null;
			[ComponentCanNotToGet]
			private AutoSetupImage icon2 = null;
			private AutoSetupImage icon = null;
			private Text v = null;
			[ComponentCanNotToGet]
			private Text b = null;

			public void Create()
			{
				Initialization(parent);
			}

			public void SetActive(bool b)
			{
				if (parent != null) Util.SetActiveSafe(parent, b, false);
			}

			/// <summary>
			/// _b is the difference from the base value. Zero or more gets a plus sign and the
			/// bonus color, and a negative value gets a minus and the penalty color; for example, 0
			/// shows "+0" and -3 shows "-3".
			/// </summary>
			public void SetInfo(string i, string i2, int _v, int _b)
			{
				if (icon != null) icon.SetupIcon(i);
				if (icon2 != null) icon2.SetupIcon(i2);
				if (v != null) v.text = _v.ToString();

				if (b != null)
				{
					string sign = string.Empty;
					if (_b >= 0)
					{
						b.color = UICustomizer.i.Color("PARAM_BONUS");
						sign = "+";
					}
					else
					{
						b.color = UICustomizer.i.Color("PARAM_PENALTY");
						sign = "-";
					}

					b.text = sign + Math.Abs(_b).ToString();
				}
			}
		}

		[SerializeField]
		private InfoElement health = null;
		[SerializeField]
		private InfoElement ap = null;
		[SerializeField]
		private InfoElement moveCost = null;
		[SerializeField]
		private InfoElement armor = null;
		[SerializeField]
		private InfoElement damage = null;
		[SerializeField]
		private InfoElement range = null;
		[SerializeField]
		private InfoElement damageCost = null;
		[SerializeField]
		private InfoElement splashDamage = null;
		[SerializeField]
		private Text unitExperience = null;
		[SerializeField]
		private UIPanelSelector panels = null;
		[SerializeField]
		private IgLocalized unitName = null;
		[SerializeField]
		private UITextArea unitDesc = null;

		[SerializeField]
		private Text experience = null;

		public Text Experience { get { return experience; } }

		/// <summary>
		/// Clone of the last unit shown, used for comparison in SetInfo. It is reset to null when
		/// the language changes.
		/// </summary>
		private IgUnitDesc storedDesc = null;

		private bool wasStarted = false;

		private string storedLang = string.Empty;

		private void Start()
		{
			if (wasStarted) return;
			wasStarted = true;

			if (health != null) health.Create();
			if (damage != null) damage.Create();
			if (range != null) range.Create();
			if (splashDamage != null) splashDamage.Create();
			if (moveCost != null) moveCost.Create();
			if (ap != null) ap.Create();
			if (damageCost != null) damageCost.Create();
			if (armor != null) armor.Create();
		}

		private void OnDisable()
		{
		}

		/// <summary>
		/// A language change forces a full refresh that bypasses the panel callback. Otherwise an
		/// equal description per IgUnitDesc.Compare returns early, and with panels present,
		/// SetInfoImpl is passed to UpdateSelection instead of being run directly.
		/// </summary>
		public void SetInfo(IgUnitDesc desc)
		{
			bool updateUnconditionally = false;
			if (storedLang != IgLocalization.i.currentLanguage)
			{
				storedLang = IgLocalization.i.currentLanguage;
				storedDesc = null;
				updateUnconditionally = true;
			}

			if (!wasStarted) Start();

			if (!updateUnconditionally && IgUnitDesc.Compare(storedDesc, desc)) return;

			if (panels == null || updateUnconditionally)
			{
				SetInfoImpl(desc);
				if (panels != null) panels.UpdateSelection();
			}
			else panels.UpdateSelection(() => SetInfoImpl(desc));
		}

		private void SetInfoImpl(IgUnitDesc desc)
		{
			// Stores a clone for the next comparison. A null desc gives an empty statId, which
			// yields empty name and description tags.
			storedDesc = desc == null ? null : desc.Clone();
			string statId = storedDesc != null ? storedDesc.statId : string.Empty;

			if (unitName != null) unitName.Localize(GetUnitNameTag(statId));

			if (unitDesc != null) unitDesc.OriginalText = IgLocalization.i.GetString(GetUnitDescTag(statId));

			if (unitExperience != null)
			{
				if (storedDesc == null)
					unitExperience.text = string.Empty;
				else
					unitExperience.text = storedDesc.exp.ToString();
			}

			IgDatabase.Stat stat = IgDatabase.i.GetStatById(statId);

			// A missing id, description or database stat hides every stat row and returns before
			// any temporary unit is created.
			if (string.IsNullOrEmpty(statId) || storedDesc == null || stat == null)
			{

				if (health != null) health.SetActive(false);
				if (damage != null) damage.SetActive(false);
				if (range != null) range.SetActive(false);
				if (splashDamage != null) splashDamage.SetActive(false);
				if (moveCost != null) moveCost.SetActive(false);
				if (ap != null) ap.SetActive(false);
				if (damageCost != null) damageCost.SetActive(false);
				if (armor != null) armor.SetActive(false);

				return;
			}

			// The bonus is the final value minus the base; for example, base health 10 with
			// maxHealth 12 shows 10 and +2.
			IgUnit unit = IgUnit.CreateTempUnit(statId, storedDesc);

			if (health != null)
			{
				health.SetActive(true);
				health.SetInfo("HEALTH", null, stat.health, unit.maxHealth - stat.health);
			}

			if (moveCost != null)
			{
				moveCost.SetActive(true);
				moveCost.SetInfo("MOVECOST", null, stat.move_cost, 0);
			}

			if (ap != null)
			{
				ap.SetActive(true);
				ap.SetInfo("AP", null, stat.ap, unit.maxAp - stat.ap);
			}

			if (armor != null)
			{
				armor.SetActive(true);
				armor.SetInfo("ARMOR", null, stat.armor, unit.maxArmor - stat.armor);
			}

			// Damage, splash, range and use cost come from the primary skill. Damage rows hide at
			// zero and range hides unless positive, while use cost hides only when there is no
			// skill.
			IgSkill primarySkill = unit.parms.primary;

			if (damage != null)
			{
				bool haveDamage = primarySkill != null && primarySkill.target_damage != 0;
				damage.SetActive(haveDamage);

				if (haveDamage)
				{
					// The base value is the raw damage expression evaluated for this skill. The
					// bonus is the skill's current damage minus that.
					int v = IgSkill.EvaluateSkillExpression(primarySkill, primarySkill.raw.target_damage, "target_damage");
					damage.SetInfo("DAMAGE", null, v, primarySkill.target_damage - v);
				}
			}

			if (splashDamage != null)
			{
				bool haveDamage = primarySkill != null && primarySkill.splash_damage != 0;
				splashDamage.SetActive(haveDamage);

				if (haveDamage)
				{
					int v = IgSkill.EvaluateSkillExpression(primarySkill, primarySkill.raw.splash_damage, "splash_damage");
					splashDamage.SetInfo("DAMAGE", GetSplashDamageId(primarySkill.zone), v, primarySkill.splash_damage - v);
				}
			}

			if (range != null)
			{
				bool haveRange = primarySkill != null && primarySkill.range > 0;
				range.SetActive(haveRange);

				if (haveRange)
					range.SetInfo("RANGE", null, primarySkill.range, 0);
			}

			if (damageCost != null)
			{
				damageCost.SetActive(primarySkill != null);

				if (primarySkill != null)
					damageCost.SetInfo("USECOST", null, primarySkill.actualUseCost, 0);
			}

			// Destroys the temporary unit. Every path after its creation reaches this line.
			Util.DestroyImmediateSafe(unit.gameObject);
		}

		/// <summary>
		/// For example, "archer" gives NAME_ARCHER, and an empty id gives the empty tag.
		/// </summary>
		public static IgLocalizationTag GetUnitNameTag(string statId)
		{
			if (String.IsNullOrEmpty(statId))
				return IgLocalizationTag.empty;
			else
				return new IgLocalizationTag("NAME_" + statId.ToUpper());
		}

		public static IgLocalizationTag GetUnitDescTag(string statId)
		{
			if (String.IsNullOrEmpty(statId))
				return IgLocalizationTag.empty;
			else
				return new IgLocalizationTag("DESC_" + statId.ToUpper());
		}

		/// <summary>
		/// Single and Custom_Single return null, so the splash row gets no second icon. Line gives
		/// "ZONE_LINE", and every other zone gives "ZONE_SQUARE".
		/// </summary>
		public static string GetSplashDamageId(IgSkill.Zone zone)
		{
			switch (zone)
			{
				case IgSkill.Zone.Single:
				case IgSkill.Zone.Custom_Single:
					return null;
				case IgSkill.Zone.Line:
					return "ZONE_" + IgSkill.Zone.Line.ToString().ToUpper();
				default:
					return "ZONE_" + IgSkill.Zone.Square.ToString().ToUpper();
			}
		}
	}
}
