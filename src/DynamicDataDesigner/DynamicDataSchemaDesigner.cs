using System;

namespace DynamicDataDesigner
{
	// Schema of a data type for the dynamic data designer: which members it declares
	// and how it lays out its dictionaries and vectors. Read by the designer, not at run time.
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
	public class DynamicDataSchemaDesigner : Attribute
	{
		/// <summary>
		/// By default all three members are declared, and each collection kind keeps its own
		/// layout.
		/// </summary>
		public DDD_DECLS DECLS = DDD_DECLS.All;
		/// <summary>
		/// Can be set to another kind, for example ARRAY, to change the layout.
		/// </summary>
		public EDynamicDataKind DICTIONARY = EDynamicDataKind.DICTIONARY;
		public EDynamicDataKind VECTOR = EDynamicDataKind.VECTOR;
	}
}
