using System;

/// <summary>
/// Marks a string as the path of a prefab under Resources (for IgResources.Load/Instantiate).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ResourcePrefabAttribute : Attribute
{
}
