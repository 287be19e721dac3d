using System;

// AutoDatabaseLoad treats field as int and calculates value using Enum.Parse function
[AttributeUsage(AttributeTargets.Field)]
public class EnumMaskDatabaseLoad : Attribute
{
	/// <summary>
	/// Stored as given; a null type is not rejected here.
	/// </summary>
	public EnumMaskDatabaseLoad(Type enumType)
	{
		this.enumType = enumType;
	}

	public Type enumType { get; private set; }
}
