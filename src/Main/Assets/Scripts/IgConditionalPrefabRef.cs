/*
 * Creates the referenced prefab instance only when Condition holds for the build defines; an empty
 * condition creates nothing.
 */
using UnityEngine;

[AddComponentMenu("IG/Conditional Prefab Reference")]
public class IgConditionalPrefabRef : IgPrefabRef
{
	public string Condition;

	protected override GameObject CreateInstance()
	{
		return IgBuildSettings.CheckDefines(Condition, false) ? base.CreateInstance() : null;
	}
}
