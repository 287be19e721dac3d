// Stand-in for the game's [Serialize] (its addition to whydoidoit's Unity Serializer): a field or property marked with it is stored by UnitySerializer, public or not.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public sealed class SerializeAttribute : Attribute
{
}
