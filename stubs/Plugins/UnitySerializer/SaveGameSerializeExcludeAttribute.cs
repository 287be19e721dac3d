// Stand-in for the game's [SaveGameSerializeExclude] (its addition to whydoidoit's Unity Serializer): a member left out of a saved battle.
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public sealed class SaveGameSerializeExcludeAttribute : Attribute
{
}
