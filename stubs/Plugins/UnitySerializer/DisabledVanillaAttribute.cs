// Stand-in for the game's [DisabledVanilla] (its addition to whydoidoit's Unity Serializer): a type the plain (vanilla) save rules leave alone.
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
public sealed class DisabledVanillaAttribute : Attribute
{
}
