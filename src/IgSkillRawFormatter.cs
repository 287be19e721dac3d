/*
 * Same placeholder scheme as the live-skill formatter, but reads raw database skill records.
 * Expressions are evaluated with every variable as 0 and rounded to an int. In this version a
 * duration of zero or less counts as absent, range_change takes the place of use_cost_change, and
 * apchange is evaluated with no unit or skill. Conditional results go through
 * IgSkillDescription.ParseSkillRaw.
 */
using System;
using UnityEngine;
using System.Collections;

public class IgSkillRawFormatter : IFormatProvider, ICustomFormatter
{
	static readonly string[] skillParameters = {
		"target_damage",
		"splash_damage",
		"duration",
		"apchange",
		"pierce",
		"target_damage_change",
		"splash_damage_change",
		"range_change",
		"energy"
	};
	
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
		if(!Equals(formatProvider)) {
			return null;
		}
		if(string.IsNullOrEmpty(format)) {
			return string.Empty;
		}
		if(!(arg is IgDatabase.Skill)) {
			return string.Empty;
		}
		IgDatabase.Skill raw = arg as IgDatabase.Skill;
		if(raw == null || string.IsNullOrEmpty(raw.id)) {
			return string.Empty;
		}
		// "?name:A:B" selects A for a non-zero value and B for zero or no value; any other part
		// count yields an empty string.
		if(format[0] == '?') {
			string[] queryStrings = format.Split(new char[]{':'}, System.StringSplitOptions.RemoveEmptyEntries); 
			if(queryStrings == null || queryStrings.Length != 3) {
				return string.Empty;
			}
			System.Nullable<int> qR = GetResult(raw, queryStrings[0].Substring(1));
			int resIdx = 2;
			if(qR.HasValue && qR.Value != 0) {
				resIdx = 1;
			}
			return IgSkillDescription.ParseSkillRaw(raw, IgSingletonClassic<IgLocalization>.i.GetString(new IgLocalizationTag(queryStrings[resIdx])));
		}
		System.Nullable<int> r = GetResult(raw, format);
		if(r.HasValue) {
			return r.Value.ToString();
		}
		return string.Empty;
	}
	
	private static System.Nullable<int> GetResult(IgDatabase.Skill skill, string format)
	{
		int r = 0;
		// A leading '-' negates the value, and the name is matched lowercased with spaces removed.
		bool reverse = format[0] == '-';
		if(reverse) {
			format = format.Substring(1);
		}
		format = format.ToLower().Replace(" ", string.Empty);
		switch(format) {
		case "target_damage":
			r = EvaluateRawExpression(skill.target_damage);
			break;
		case "splash_damage":
			r = EvaluateRawExpression(skill.splash_damage);
			break;
		case "duration":
			// A duration of zero or less returns null, so a conditional picks its second tag and
			// GetAllParameters stores an empty string.
			int rd = EvaluateRawExpression(skill.duration);
			if(rd > 0) {
				r = rd;
			} else {
				return null;
			}
			break;
		case "apchange":
			// With no unit or skill supplied, only the raw current and max expressions count; the
			// max wins unless it is zero.
			int apchange_cur = IgSkill.EvaluateApChange(null, null, skill.ap_change_current, "ap_change_current");
			int apchange_max = IgSkill.EvaluateApChange(null, null, skill.ap_change_max, "ap_change_max");
			if(apchange_max != 0) {
				r = apchange_max;
			} else {
				r = apchange_cur;
			}
			break;
		case "pierce":
			r = EvaluateRawExpression(skill.pierce);
			break;
		case "target_damage_change" :
			r = EvaluateRawExpression(skill.target_damage_change);
			break;
		case "splash_damage_change" :
			r = EvaluateRawExpression(skill.splash_damage_change);
			break;
		case "range_change" :
			r = skill.range_change;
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
	
	/// <summary>
	/// Created on first use and shared by all calls; it answers 0 for every variable name, so
	/// variable terms contribute as zero.
	/// </summary>
	static IgExpression.VariablesDelegate varDelegate;
	
	public static int EvaluateRawExpression(IgExpression expr)
	{
		IgExpression exprTmp = expr;
		if(varDelegate == null) {
			varDelegate = delegate (string variableName){
				return 0f;
			};
		}
		float result = exprTmp.Evaluate(varDelegate);
		// Mathf.RoundToInt rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4.
		return Mathf.RoundToInt(result);
	}
	
	public static Hashtable GetAllParameters(IgDatabase.Skill skill)
	{
		Hashtable h = new Hashtable();
		// Names without a value, such as a non-positive duration, are stored as empty strings.
		foreach(string str in skillParameters) {
			System.Nullable<int> r = GetResult(skill, str);
			h.Add(str, (r.HasValue ? r.Value.ToString() : string.Empty));
		}
		return h;
	}
}
