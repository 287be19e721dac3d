// Part of the stand-in for whydoidoit's Unity Serializer: the names under which stored data names its types, and finding a type again (UnitySerializer.MapMissingType when no assembly has it).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Serialization
{
	internal static class TypeNames
	{
		static readonly Dictionary<string, Type> found = new Dictionary<string, Type>();

		// The full name, with the assembly's short name for types outside the core library
		internal static string Name(Type type)
		{
			if(type.Assembly == typeof(object).Assembly)
				return type.FullName;
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		internal static Type Resolve(string name)
		{
			if(string.IsNullOrEmpty(name))
				return null;
			Type type;
			if(found.TryGetValue(name, out type))
				return type;
			type = Find(name);
			if(type == null)
				type = UnitySerializer.MapType(name);
			if(type != null)
				found[name] = type;
			return type;
		}

		static Type Find(string name)
		{
			Type type = null;
			try
			{
				type = Type.GetType(name, false);
			}
			catch(Exception)
			{
				// a malformed or unloadable name: look for the type name alone
			}
			if(type != null)
				return type;
			string typeName = TypeNameOnly(name);
			foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					type = assembly.GetType(typeName, false);
				}
				catch(Exception)
				{
					type = null;
				}
				if(type != null)
					return type;
			}
			return null;
		}

		// "Namespace.Type+Nested, Assembly, Version=..." without the assembly part (commas inside generic arguments stay)
		static string TypeNameOnly(string name)
		{
			int depth = 0;
			for(int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if(c == '[')
					depth++;
				else if(c == ']')
					depth--;
				else if(c == ',' && depth == 0)
					return name.Substring(0, i).Trim();
			}
			return name.Trim();
		}
	}
}
