/// <summary>
/// The base of the app store classes: each store names the file of its items list.
/// In-app purchases are off (IgCurrencyConverter.enabledInApps), so no store is asked.
/// </summary>
public abstract class IgIMarket
{
}
