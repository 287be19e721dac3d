/*
 * Custom formatter that fills placeholders such as {0:target_damage} from a live IgSkill passed as
 * the argument. A plain name becomes a number through GetResult. The conditional form
 * "?name:tagA:tagB" picks one of two localization tags by whether the value is non-zero, and
 * returns that text expanded by IgSkillDescription.ParseSkill. GetAllParameters maps every known
 * name to its text value.
 */
using System;
using UnityEngine;
using System.Collections;

public class IgSkillFormatter : IFormatProvider, ICustomFormatter
{
	static readonly string[] skillParameters = {
		"target_damage",
		"splash_damage",
		"duration",
		"apchange",
		"pierce",
		"target_damage_change",
		"splash_damage_change",
		"use_cost_change",
		"energy"
	};
	
	/// <summary>
	/// string.Format asks for ICustomFormatter; this instance serves that request and returns null
	/// for anything else.
	/// </summary>
	public object GetFormat(Type formatType)
	{
		if(formatType == typeof(ICustomFormatter)) {
			return this;
		} else {
			return null;
		}
	}
	
	public string Format(string format, object arg, IFormatProvider formatProvider)
	{
		// Returning null for a different provider lets string.Format fall back to the argument's
		// own formatting.
		if(!Equals(formatProvider)) {
			return null;
		}
		if(string.IsNullOrEmpty(format)) {
			return string.Empty;
		}
		if(!(arg is IgSkill)) {
			return string.Empty;
		}
		IgSkill skill = arg as IgSkill;
		if(skill == null || string.IsNullOrEmpty(skill.id) || skill.raw == null) {
			return string.Empty;
		}
		// For "?pierce:A:B" the split gives three parts: a non-zero pierce selects A at index 1,
		// while zero or an unknown name selects B. Any other part count gives an empty string, and
		// RemoveEmptyEntries drops empty parts such as the one in "?x::B".
		if(format[0] == '?') {
			string[] queryStrings = format.Split(new char[]{':'}, System.StringSplitOptions.RemoveEmptyEntries); 
			if(queryStrings == null || queryStrings.Length != 3) {
				return string.Empty;
			}
			System.Nullable<int> qR = GetResult(skill, queryStrings[0].Substring(1));
			int resIdx = 2;
			if(qR.HasValue && qR.Value != 0) {
				resIdx = 1;
			}
			return IgSkillDescription.ParseSkill(skill, IgSingletonClassic<IgLocalization>.i.GetString(new IgLocalizationTag(queryStrings[resIdx])));
		}
		System.Nullable<int> r = GetResult(skill, format);
		if(r.HasValue) {
			return r.Value.ToString();
		}
		return string.Empty;
	}
	
	/// <summary>
	/// A leading '-' negates the result, and the name is lowercased with its spaces removed.
	/// "-Splash_Damage" gives the negative of actualSplashDamage. An unknown name returns null.
	/// </summary>
	private static System.Nullable<int> GetResult(IgSkill skill, string format)
	{
		int r = 0;
		bool reverse = format[0] == '-';
		if(reverse) {
			format = format.Substring(1);
		}
		format = format.ToLower().Replace(" ", string.Empty);
		
		IgUnit owner;
		switch(format) {
		case "target_damage":
			r = skill.actualTargetDamage;
			break;
		case "splash_damage":
			r = skill.actualSplashDamage;
			break;
		case "duration":
			r = skill.limitedDuration;
			break;
		case "apchange":
			owner = null;
			// The owner is passed only when the skill affects itself; the max value is used unless
			// it is zero.
			if(skill.IsAffectSelf()) {
				owner = skill.owner;
			}
			int apchange_min = skill.ApChangeCurrent(owner);
			int apchange_max = skill.ApChangeMax(owner);
			if(apchange_max != 0) {
				r = apchange_max;
			} else {
				r = apchange_min;
			}
			break;
		case "pierce":
			r = skill.pierce;
			break;
		case "target_damage_change":
			// Change expressions are evaluated against the owner's primary skill when an owner and
			// a primary exist, and against the skill itself otherwise.
			IgSkill target_damage_change_owner = skill.owner != null && skill.owner.parms.primary != null ? skill.owner.parms.primary : skill;
			r = IgSkill.EvaluateSkillExpression(target_damage_change_owner, skill.targetDamageChange, "target_damage_change");
			break;
		case "splash_damage_change" :
			IgSkill splash_damage_change_owner = skill.owner != null && skill.owner.parms.primary != null ? skill.owner.parms.primary : skill;
			r = IgSkill.EvaluateSkillExpression(splash_damage_change_owner, skill.splashDamageChange, "splash_damage_change");
			break;
		case "use_cost_change" :
			IgSkill use_cost_change_owner = skill.owner != null && skill.owner.parms.primary != null ? skill.owner.parms.primary : skill;
			r = IgSkill.EvaluateSkillExpression(use_cost_change_owner, skill.raw.use_cost_change, "use_cost_change");
			break;
		case "energy" :
			r = 0;
			break;
		default:
			return null;
		}
		if(reverse) {
			r = -r;
		}
		return r;
	}
	
	public static Hashtable GetAllParameters(IgSkill skill)
	{
		Hashtable h = new Hashtable();
		// Every listed name has a case in GetResult, so each entry holds a number.
		foreach(string str in skillParameters) {
			System.Nullable<int> r = GetResult(skill, str);
			h.Add(str, (r.HasValue ? r.Value.ToString() : string.Empty));
		}
		return h;
	}
}
