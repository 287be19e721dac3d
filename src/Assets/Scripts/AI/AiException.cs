using System;

namespace LORROTEC.FendeTia.Ai
{
	public class AiException : Exception
	{
		public AiException()
		{
		}

		public AiException(string message)
			: base(message)
		{
		}

		public AiException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
