using System;

/// <summary>
/// Field that is added to the prefab class's object on creation
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CallAdd : Attribute{}
