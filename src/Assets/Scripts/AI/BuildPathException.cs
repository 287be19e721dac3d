/*
 * An AiException type for path-building failures, with the usual three exception constructors.
 */
using System;

namespace LORROTEC.FendeTia.Ai
{
	public class BuildPathException : AiException
	{
		public BuildPathException()
		{
		}

		public BuildPathException(string message)
			: base(message)
		{
		}

		public BuildPathException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
