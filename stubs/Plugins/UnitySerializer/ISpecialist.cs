// Stand-in for Serialization.ISpecialist (whydoidoit's Unity Serializer): turns a field's value into the value stored in its place, and back.
namespace Serialization
{
	public interface ISpecialist
	{
		object Serialize(object value);

		object Deserialize(object value);
	}
}
