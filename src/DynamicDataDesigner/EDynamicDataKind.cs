namespace DynamicDataDesigner
{
	// How the designer lays out a collection
	public enum EDynamicDataKind
	{
		/// <summary>
		/// The designer's defaults never pick ARRAY; it must be chosen explicitly.
		/// </summary>
		ARRAY,
		VECTOR,
		DICTIONARY,
	}
}
