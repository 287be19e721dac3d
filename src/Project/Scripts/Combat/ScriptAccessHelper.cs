// Постоянные для скриптов миссий
public static class ScriptAccessHelper
{
	// Волны воздействия на объекты поля (IgCombat.AffectObjects)
	public static class Layer
	{
		public const int Unit = 0;		// первая волна: воздействие юнита или сцены
	}
}
