/// <summary>
/// Обновления игровых данных (база, тексты, диалоги) без обновления приложения.
/// Сервер обновлений снаружи, здесь его нет: запрос не находит обновления,
/// и игра читает свои собственные ресурсы.
/// </summary>
public class IgUpdater : IgSingletonClassic<IgUpdater>
{
	/// <summary>
	/// Ревизия установленного обновления данных, -1 - обновления нет.
	/// </summary>
	const int noUpdateRevision = -1;

	/// <summary>
	/// Спрашивает сервер обновлений, нет ли новых данных: новых данных нет.
	/// </summary>
	public void Request()
	{
	}

	/// <summary>
	/// Ставит скачанное обновление на место текущих данных.
	/// Возвращает true, если данные сменились: скачанного обновления нет, ничего не меняется.
	/// </summary>
	public bool Replace()
	{
		return false;
	}

	/// <summary>
	/// Текст ресурса path (id - его имя в пакете обновления) или null, если ресурса нет.
	/// </summary>
	public string LoadTextResource(string path, string id)
	{
		return IgUtils.LoadTextResource(path);
	}

	/// <summary>
	/// Ревизия данных, которые поставляются с приложением.
	/// </summary>
	public static int GetAppRevision()
	{
		return IgBuildSettings.bundleVersionNumber;
	}

	public static int GetUpdateRevision()
	{
		return noUpdateRevision;
	}

	/// <summary>
	/// Версия сохранений миссий: ревизия данных, на которых идёт игра.
	/// </summary>
	public static int GetSaveGameVersion()
	{
		int update = GetUpdateRevision();
		return update != noUpdateRevision ? update : GetAppRevision();
	}
}
