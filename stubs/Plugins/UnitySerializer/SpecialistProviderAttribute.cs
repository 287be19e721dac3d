// Stand-in for Serialization.SpecialistProviderAttribute (whydoidoit's Unity Serializer): marks a class as an ISpecialist that [Specialist] fields may name.
using System;

namespace Serialization
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SpecialistProviderAttribute : Attribute
	{
	}
}
