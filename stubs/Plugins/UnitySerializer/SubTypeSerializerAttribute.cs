// Stand-in for Serialization.SubTypeSerializerAttribute (whydoidoit's Unity Serializer): puts a SerializerExtensionBase<T> class in charge of storing a type and every type derived from it.
using System;

namespace Serialization
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class SubTypeSerializerAttribute : Attribute
	{
		internal readonly Type SerializesType;

		public SubTypeSerializerAttribute(Type serializesType)
		{
			SerializesType = serializesType;
		}
	}
}
