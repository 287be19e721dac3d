// The debug report of the session, started by the application's first objects (IgApp, IgStartGame). Nothing in
// the game reads a report, so starting it keeps nothing: the session's errors stay in the engine's own log.
public static class IgDebugReport
{
	public static void Init()
	{
	}
}
