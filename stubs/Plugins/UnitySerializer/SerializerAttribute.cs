// Stand-in for Serialization.SerializerAttribute (whydoidoit's Unity Serializer): puts a SerializerExtensionBase<T> class in charge of storing one exact type.
using System;

namespace Serialization
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class SerializerAttribute : Attribute
	{
		internal readonly Type SerializesType;

		public SerializerAttribute(Type serializesType)
		{
			SerializesType = serializesType;
		}
	}
}
