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

/// <summary>
/// Component to initialize together with a prefab class
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class CompToInit : Attribute
{
	public Type type;

	public CompToInit(Type type)
	{
		this.type = type;
	}
}

/// <summary>
/// Field that is added to the prefab class's object on creation
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CallAdd : Attribute{}
