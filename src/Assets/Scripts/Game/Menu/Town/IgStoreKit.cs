using UnityEngine;

/// <summary>
/// Localization tags for the purchase success title and for the gems and coins success messages.
/// </summary>
public class IgStoreKit : IgSingletonClassic<IgStoreKit>
{
	// Тайтлы для соббщений успешной покупки ключей
	static readonly IgLocalizationTag STOREKIT_TITLE_MESSAGE = IgLocTag.STOREKIT_TITLE_MESSAGE;

	// Сообщения успешной покупки ключей
	static readonly IgLocalizationTag STOREKIT_SUCCESS_GEMS = IgLocTag.STOREKIT_SUCCESS_GEMS;
	static readonly IgLocalizationTag STOREKIT_SUCCESS_COINS = IgLocTag.STOREKIT_SUCCESS_COINS;
}
