// Stand-in for the game's [NotState] (its addition to whydoidoit's Unity Serializer): a member that is no part of an object's saved state.
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, Inherited = true)]
public sealed class NotStateAttribute : Attribute
{
}
