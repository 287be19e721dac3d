using System;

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
