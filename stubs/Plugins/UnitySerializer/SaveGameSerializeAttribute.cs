// Stand-in for the game's [SaveGameSerialize] (its addition to whydoidoit's Unity Serializer): marks a type whose state a saved battle keeps.
using System;

[AttributeUsage(AttributeTargets.All, Inherited = true)]
public sealed class SaveGameSerializeAttribute : Attribute
{
}
