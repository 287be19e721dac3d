public static class IgDebug
{
	// Log
	public static IgDebugTimer Timer(string id)
	{
		return new IgDebugTimer();
	}
}
