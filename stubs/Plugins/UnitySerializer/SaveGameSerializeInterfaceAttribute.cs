// Stand-in for the game's [SaveGameSerializeInterface] (its addition to whydoidoit's Unity Serializer): marks an interface whose implementations a saved battle keeps.
using System;

[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = true)]
public sealed class SaveGameSerializeInterfaceAttribute : Attribute
{
}
