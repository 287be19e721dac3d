// Stand-in for Serialization.ICreateObject (whydoidoit's Unity Serializer): makes (or finds) the instance that restored state goes into, for the types of a [CreatorForInterface].
using System;

namespace Serialization
{
	public interface ICreateObject
	{
		object Create(Type itemType);
	}
}
