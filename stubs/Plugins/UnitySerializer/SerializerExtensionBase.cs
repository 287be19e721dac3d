// Stand-in for SerializerExtensionBase<T> (whydoidoit's Unity Serializer, global as the game's files use it): stores a T as the short list of values Save gives, and makes it again with Load.
using System.Collections.Generic;
using System.Linq;
using Serialization;

public class SerializerExtensionBase<T> : ISerializeObject
{
	public virtual IEnumerable<object> Save(T target)
	{
		return new object[0];
	}

	public virtual object Load(object[] data, object instance)
	{
		return instance;
	}

	object[] ISerializeObject.Serialize(object target)
	{
		IEnumerable<object> values = Save((T)target);
		return values == null ? new object[0] : values.ToArray();
	}

	object ISerializeObject.Deserialize(object[] data, object instance)
	{
		return Load(data, instance);
	}
}
