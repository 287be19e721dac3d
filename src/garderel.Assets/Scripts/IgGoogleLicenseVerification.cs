using System;
using System.Collections;

/// <summary>
/// Проверка лицензии игры у сервера лицензий Google Play.
/// </summary>
public static class IgGoogleLicenseVerification
{
	// Ответы сервера лицензий
	enum ResponseCode
	{
		LICENSED = 0x0,
		NOT_LICENSED = 0x1,
		LICENSED_OLD_KEY = 0x2,
	}

	/// <summary>
	/// Спрашивает сервер лицензий и передаёт в onResult, есть ли у игрока лицензия.
	/// apiKey - открытый ключ приложения, которым подписан ответ сервера.
	/// </summary>
	public static IEnumerator CheckLicense(string apiKey, Action<bool> onResult)
	{
		bool answered = false;
		ResponseCode response = ResponseCode.NOT_LICENSED;

		AskLicenseServer(apiKey, code => { response = code; answered = true; });

		while (!answered)
			yield return null;

		if (onResult != null)
			onResult(response == ResponseCode.LICENSED || response == ResponseCode.LICENSED_OLD_KEY);
	}

	// Сервер лицензий Google Play снаружи, здесь его нет:
	// его заменяет заглушка, которая всегда отказывает.
	static void AskLicenseServer(string apiKey, Action<ResponseCode> onResponse)
	{
		onResponse(ResponseCode.NOT_LICENSED);
	}
}
