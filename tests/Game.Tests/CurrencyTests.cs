using Xunit;

public class CurrencyTests : GameTest
{
	static IgPlayerProfile StartGame(int money, int gems)
	{
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		// a new player starts with the coins the game data gives: spend them to begin from the amounts asked
		IgPlayerProfile.i.SpentMoney(IgPlayerProfile.i.money, IgReasonForSpending.PurchaseItem);
		IgPlayerProfile.i.AddMoney(money);
		IgPlayerProfile.i.AddGems(gems);
		return IgPlayerProfile.i;
	}

	[Fact]
	public void WorkshopRecipeChargesItsGemPriceInCoins()
	{
		IgPlayerProfile profile = StartGame(12000, 0);
		// a workshop recipe as the database holds it: two gems for three hundred coins
		IgDatabase.Recipe recipe = new IgDatabase.Recipe("[2,gems]", "[300,coins]", IgDatabase.i);
		IgCurrencyConverter.Price price = ((IgDatabase.Recipe.CurrencyRecipe)recipe.RecipeFrom[0]).price;
		Assert.Equal(IgCurrency.Money, price.curr);
		// The recipe's gem price is charged in coins at the recipe rate.
		Assert.Equal(2 * IgCurrencyConverter.convertion_recipe, price.price);
		Assert.True(IgCurrencyConverter.CheckCurrency(price));

		recipe.UseRecipe();
		// From the sum, 2 × convertion_recipe is 10000, that is 5000 coins a gem; the recipe then
		// pays its 300 coins.
		Assert.Equal(12000 - 10000 + 300, profile.money);
		Assert.Equal(0, profile.gems);
		// 2300 coins are left, under the 10000 the price asks.
		Assert.False(IgCurrencyConverter.CheckCurrency(price));
	}

	[Fact]
	public void ConvertedPricesAreWholeTensOfCoins()
	{
		IgCurrencyConverter.Price fromGems = IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, 3), IgCurrencyConverter.convertion_mispbuy);
		Assert.Equal(IgCurrency.Money, fromGems.curr);
		// 3 gems at the mispbuy rate give 45000 coins, 15000 a gem.
		Assert.Equal(45000, fromGems.price);
		// A coin price with rate 0 keeps its currency and is rounded up to whole tens: 1234
		// becomes 1240.
		IgCurrencyConverter.Price coins = IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Money, 1234), 0);
		Assert.Equal(1240, coins.price);
	}

	[Fact]
	public void SpendingMoreThanYouHaveIsRefusedAndTakesNothing()
	{
		IgPlayerProfile profile = StartGame(100, 2);
		// Each refused spend takes nothing, not even part of the price.
		Assert.False(IgCurrencyConverter.SpentCurrency(new IgCurrencyConverter.Price(IgCurrency.Money, 150), IgReasonForSpending.PurchaseItem));
		Assert.False(IgCurrencyConverter.SpentCurrency(new IgCurrencyConverter.Price(IgCurrency.Gems, 3), IgReasonForSpending.PurchaseItem));
		Assert.Equal(100, profile.money);
		Assert.Equal(2, profile.gems);

		Assert.True(IgCurrencyConverter.SpentCurrency(new IgCurrencyConverter.Price(IgCurrency.Gems, 2), IgReasonForSpending.PurchaseItem));
		Assert.True(IgCurrencyConverter.SpentCurrency(new IgCurrencyConverter.Price(IgCurrency.Money, 100), IgReasonForSpending.PurchaseItem));
		// A zero price is paid even with an empty purse.
		Assert.True(IgCurrencyConverter.SpentCurrency(new IgCurrencyConverter.Price(IgCurrency.Money, 0), IgReasonForSpending.PurchaseItem));
		Assert.Equal(0, profile.money);
		Assert.Equal(0, profile.gems);

		IgCurrencyConverter.AddCurrency(new IgCurrencyConverter.Price(IgCurrency.Gems, 5));
		// Coins add to the same money as Money.
		IgCurrencyConverter.AddCurrency(new IgCurrencyConverter.Price(IgCurrency.Coins, 40));
		Assert.Equal(40, profile.money);
		Assert.Equal(5, profile.gems);
	}
}
