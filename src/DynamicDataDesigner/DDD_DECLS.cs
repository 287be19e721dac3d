using System;

namespace DynamicDataDesigner
{
	// Members the designer declares for a data type
	[Flags]
	public enum DDD_DECLS
	{
		None		= 0,
		Equals		= 1 << 0,
		GetHasCode	= 1 << 1,
		ToString	= 1 << 2,
		/// <summary>
		/// All sets all three bits, value 7.
		/// </summary>
		All			= Equals | GetHasCode | ToString,
	}
}
