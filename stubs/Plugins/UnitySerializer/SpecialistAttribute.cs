// Stand-in for Serialization.SpecialistAttribute (whydoidoit's Unity Serializer): a field marked with it is stored through the ISpecialist type it names.
using System;

namespace Serialization
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class SpecialistAttribute : Attribute
	{
		internal readonly Type Type;

		public SpecialistAttribute(Type type)
		{
			Type = type;
		}
	}
}
