// Part of the stand-in for whydoidoit's Unity Serializer: what UnitySerializer asks of a [Serializer]/[SubTypeSerializer] class (SerializerExtensionBase<T> answers it).
namespace Serialization
{
	internal interface ISerializeObject
	{
		object[] Serialize(object target);

		object Deserialize(object[] data, object instance);
	}
}
