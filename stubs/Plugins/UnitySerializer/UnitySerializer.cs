// Stand-in for Serialization.UnitySerializer (whydoidoit's Unity Serializer): serializes an object's state by the plugin's rules and restores it into an existing object, encoded with Newtonsoft.Json.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Serialization
{
	public static class UnitySerializer
	{
		// Asked for a type named in stored data that no loaded assembly has (a class renamed or moved since the data was written)
		public class TypeMappingEventArgs : EventArgs
		{
			public string TypeName { get; set; }

			public Type UseType { get; set; }
		}

		public static event EventHandler<TypeMappingEventArgs> MapMissingType;

		// Makes the [Serializer], [SubTypeSerializer] and [CreatorForInterface] classes of an assembly known
		public static void RegisterSerializationAssembly(Assembly assembly)
		{
			if(assembly == null)
				throw new ArgumentNullException("assembly");
			SerializationRegistry.Scan(assembly);
		}

		// The stored state of an object, for DeserializeInto to put back into an existing object of its type
		public static byte[] SerializeForDeserializeInto(object target)
		{
			if(target == null)
				throw new ArgumentNullException("target");
			JToken state = new StateWriter().WriteRoot(target);
			return Encoding.UTF8.GetBytes(state.ToString(Formatting.None));
		}

		// Puts the state stored by SerializeForDeserializeInto back into an existing object; members the data lacks keep their values
		public static void DeserializeInto(byte[] data, object target)
		{
			if(data == null)
				throw new ArgumentNullException("data");
			if(target == null)
				throw new ArgumentNullException("target");
			JToken state;
			using(JsonTextReader reader = new JsonTextReader(new StreamReader(new MemoryStream(data), Encoding.UTF8)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				state = JToken.ReadFrom(reader);
			}
			new StateReader().ReadInto(state, target);
		}

		internal static Type MapType(string typeName)
		{
			EventHandler<TypeMappingEventArgs> handler = MapMissingType;
			if(handler == null)
				return null;
			TypeMappingEventArgs args = new TypeMappingEventArgs();
			args.TypeName = typeName;
			handler(typeof(UnitySerializer), args);
			return args.UseType;
		}
	}
}
