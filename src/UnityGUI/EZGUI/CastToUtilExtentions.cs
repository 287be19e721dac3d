using System;

/// <summary>
/// Utility extensions the fields of a prefab class may be cast to
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class CastToUtilExtentions : Attribute
{
	public Type type;

	public CastToUtilExtentions(Type type)
	{
		this.type = type;
	}
}
