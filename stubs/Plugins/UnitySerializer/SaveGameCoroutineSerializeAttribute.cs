// Stand-in for the game's [SaveGameCoroutineSerialize] (its addition to whydoidoit's Unity Serializer): marks a script whose running RadicalRoutines a saved battle keeps.
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class SaveGameCoroutineSerializeAttribute : Attribute
{
}
