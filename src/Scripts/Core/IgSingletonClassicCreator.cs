/*
 * Serialization factory for types marked ISingletonClassic. Instead of building a new object, it
 * walks up the requested type's bases to the IgSingletonClassic<> it derives from and returns that
 * class's static i through reflection, so deserialization reuses the singleton.
 */
using System;
using System.Reflection;
using Serialization;

[CreatorForInterface(typeof(ISingletonClassic))]
public class IgSingletonClassicCreator : ICreateObject
{
	public IgSingletonClassicCreator()
	{
	}
	
	public object Create(Type itemType)
	{
		// Turns the closed type into the open definition IgSingletonClassic<> so any closed form
		// can be matched.
		Type singletonBaseType = typeof(IgSingletonClassic<object>).GetGenericTypeDefinition();
		
		Type t = itemType;
		while(!TypeHelper.IsGenericType(t) || t.GetGenericTypeDefinition() != singletonBaseType)
			t = TypeHelper.BaseType(t);
		if(t == null) return null;
		
		PropertyInfo property = TypeHelper.GetProperty(t, "i", BindingFlags.Static | BindingFlags.Public);
		MethodInfo getter = TypeHelper.GetGetMethod(property);

		return getter.Invoke(null, null);
	}
}
