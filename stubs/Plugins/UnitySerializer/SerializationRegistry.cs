// Part of the stand-in for whydoidoit's Unity Serializer: the [Serializer], [SubTypeSerializer], [CreatorForInterface] and ISpecialist classes found in the registered assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Serialization
{
	internal static class SerializationRegistry
	{
		static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
		static readonly Dictionary<Type, ISerializeObject> serializers = new Dictionary<Type, ISerializeObject>();
		static readonly Dictionary<Type, ISerializeObject> subTypeSerializers = new Dictionary<Type, ISerializeObject>();
		static readonly Dictionary<Type, ICreateObject> creators = new Dictionary<Type, ICreateObject>();
		static readonly Dictionary<Type, ISpecialist> specialists = new Dictionary<Type, ISpecialist>();
		static readonly Dictionary<Type, ISerializeObject> extensionByType = new Dictionary<Type, ISerializeObject>();
		static readonly Dictionary<Type, ICreateObject> creatorByType = new Dictionary<Type, ICreateObject>();

		internal static void EnsureScanned(Assembly assembly)
		{
			if(!scanned.Contains(assembly))
				Scan(assembly);
		}

		internal static void Scan(Assembly assembly)
		{
			scanned.Add(assembly);
			extensionByType.Clear();
			creatorByType.Clear();
			foreach(Type type in TypesOf(assembly))
			{
				if(type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
					continue;
				try
				{
					ScanType(type);
				}
				catch(Exception)
				{
					// a type whose attributes cannot be read serializes nothing
				}
			}
		}

		static void ScanType(Type type)
		{
			foreach(SerializerAttribute attribute in type.GetCustomAttributes(typeof(SerializerAttribute), false))
			{
				ISerializeObject serializer = Make(type) as ISerializeObject;
				if(serializer != null)
					serializers[attribute.SerializesType] = serializer;
			}
			foreach(SubTypeSerializerAttribute attribute in type.GetCustomAttributes(typeof(SubTypeSerializerAttribute), false))
			{
				ISerializeObject serializer = Make(type) as ISerializeObject;
				if(serializer != null)
					subTypeSerializers[attribute.SerializesType] = serializer;
			}
			foreach(CreatorForInterfaceAttribute attribute in type.GetCustomAttributes(typeof(CreatorForInterfaceAttribute), false))
			{
				ICreateObject creator = Make(type) as ICreateObject;
				if(creator != null)
					creators[attribute.InterfaceType] = creator;
			}
		}

		// The extension class that stores a type: one for exactly that type, else one for a type it derives from
		internal static ISerializeObject FindExtension(Type type)
		{
			ISerializeObject found;
			if(extensionByType.TryGetValue(type, out found))
				return found;
			if(!serializers.TryGetValue(type, out found))
			{
				for(Type t = type; t != null && found == null; t = t.BaseType)
					subTypeSerializers.TryGetValue(t, out found);
			}
			extensionByType[type] = found;
			return found;
		}

		// The creator for a type that implements (or is) an interface named by a [CreatorForInterface]
		internal static ICreateObject FindCreator(Type type)
		{
			ICreateObject found;
			if(creatorByType.TryGetValue(type, out found))
				return found;
			if(!creators.TryGetValue(type, out found))
			{
				foreach(Type face in type.GetInterfaces())
				{
					if(creators.TryGetValue(face, out found))
						break;
				}
			}
			creatorByType[type] = found;
			return found;
		}

		internal static ISpecialist GetSpecialist(Type providerType)
		{
			ISpecialist specialist;
			if(!specialists.TryGetValue(providerType, out specialist))
			{
				specialist = Make(providerType) as ISpecialist;
				if(specialist == null)
					throw new InvalidOperationException(providerType.FullName + " is no ISpecialist");
				specialists[providerType] = specialist;
			}
			return specialist;
		}

		static object Make(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch(Exception)
			{
				return null;
			}
		}

		static IEnumerable<Type> TypesOf(Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch(ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			foreach(Type type in types)
			{
				if(type != null)
					yield return type;
			}
		}
	}
}
