// Stand-in for the game's [SaveGameCoroutineSerialize] (its addition to whydoidoit's Unity Serializer): marks a script (the mission scripts) whose state and running RadicalRoutines a saved battle keeps; this stand-in's LevelSerializer keeps its state, not its routines.
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class SaveGameCoroutineSerializeAttribute : Attribute
{
}
