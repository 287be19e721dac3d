// Stand-in for Serialization.CreatorForInterfaceAttribute (whydoidoit's Unity Serializer): names the interface whose implementations an ICreateObject class makes when state is restored.
using System;

namespace Serialization
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class CreatorForInterfaceAttribute : Attribute
	{
		internal readonly Type InterfaceType;

		public CreatorForInterfaceAttribute(Type interfaceType)
		{
			InterfaceType = interfaceType;
		}
	}
}
