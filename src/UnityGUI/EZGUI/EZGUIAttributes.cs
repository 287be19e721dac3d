using System;

/// <summary>
/// Component for getiing in initial method
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)]
public class ComponentToGet : Attribute{}

/// <summary>
/// Attribute to avoide component get in initial
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property| AttributeTargets.Class)]
public class ComponentNotToGet : Attribute{}

/// <summary>
/// Attribute get info that the field is a component but have not retrieve it
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
public class ComponentCanNotToGet : Attribute{}

/// <summary>
/// GameObject for getiing in initial method
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class GameObjectToGet : Attribute{}

/// <summary>
/// Reference name for getiing in initial method
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReferenceName : Attribute
{
	/// <summary>
	/// Set once from the constructor and read-only afterwards.
	/// </summary>
	public string reference { get; private set; }
	public ReferenceName(string _r) { reference = _r; }
}

/// <summary>
/// Components for getiing in initial method
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ComponentsAllToGet : Attribute{}

/// <summary>
/// Without AttributeUsage this marker can be applied to any target, and like the others it carries
/// no data.
/// </summary>
public class ComponentJustGet : Attribute{}
