// Stand-in for [DoNotSerialize] (whydoidoit's Unity Serializer, global as the game uses it): a member or type marked with it is never stored.
using System;

[AttributeUsage(AttributeTargets.All, Inherited = true)]
public sealed class DoNotSerializeAttribute : Attribute
{
}
