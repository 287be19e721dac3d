/// <summary>
/// Записывает игровые события статистики с их параметрами в поток аналитики игры.
/// </summary>
public static class IgStatsRecorder
{
	/// <summary>
	/// Событие eventId с параметрами prms: пары "имя", "значение".
	/// </summary>
	public static void EventA(string eventId, string[] prms)
	{
		// Events are dropped, not queued, while the analytics singleton is not yet instantiated.
		if (IgSingletonClassic<IgGoogleAnalytics>.isInstantiated)
			IgSingletonClassic<IgGoogleAnalytics>.i.Event("Stats", eventId, IgGoogleAnalytics.MakeLabel(prms), 0);
	}
}
