/*
 * Shows the craftable recipes in a scroll list and tracks which one is selected. UpdateRecipesList
 * pulls the valid recipes and drops those whose source item the player has not viewed yet. It then
 * sizes the list, fills each visible button through RecipeListButton.SetInfo, and keeps or resets
 * SelectedRecipe. Clicks go through OnClickButton, which updates SelectedRecipe and raises
 * onSelectRecipe. The static checks on RecipeListButton read a recipe's RecipeFrom and RecipeTo
 * entries, split into item and currency entries, and serve both the buttons and the Selected*
 * methods.
 */
using System;
using UnityEngine;

public class IgShopListRecipeItem
    : IgDragableScrollList<IgShopListRecipeItem.RecipeListButton>
{
	#region Variables

    /// <summary>
    /// Raised after a click changes the selection, but not when UpdateRecipesList picks a default.
    /// </summary>
    public Action onSelectRecipe;
	#endregion

	#region Properties

    /// <summary>
    /// Null until a recipe is clicked or UpdateRecipesList finds a non-empty list. While it is
    /// null, GetSelectedResultItemId returns null and the Can* checks return false.
    /// </summary>
    public IgDatabase.Recipe SelectedRecipe { get; private set; }

    public string GetSelectedResultItemId()
    {
        return RecipeListButton.GetResultItemId(SelectedRecipe);
    }

    public bool CanSelectedRecipeItem()
    {
        return RecipeListButton.CanRecipeItem(SelectedRecipe);
    }

    public bool CanSelectedRecipe()
    {
        return RecipeListButton.CanRecipe(SelectedRecipe);
    }

    public bool CanSelectedRecipeMoney()
    {
        return RecipeListButton.CanRecipeMoney(SelectedRecipe);
    }

    public IgCurrencyConverter.Price GetSelectedRecipePrice()
    {
        return RecipeListButton.GetRecipePrice(SelectedRecipe);
    }

	#endregion

	#region Methods

    /// <summary>
    /// Dragging is switched off on every button right after the base start.
    /// </summary>
    public override void Start()
    {
        if (wasStarted)
        {
            return;
        }

        base.Start();
        SetDragable();
    }

    protected override void SetDragable()
    {
        for (int idBtn = 0; idBtn < allButtons.Length; idBtn++)
        {
            allButtons[idBtn].SetDragable(false);
        }
    }

    public void UpdateRecipesList()
    {
        IgDatabase.Recipe[] validRecipes = IgDatabase.i.GetValidRecipes();
        // The predicate is true for recipes whose source item is set but not yet viewed by the
        // player. Recipes with no source item stay.
        IgUtils.ArrayRemoveIf(
            ref validRecipes,
            x =>
                {
                    string itemId =
                        RecipeListButton.GetSourceItemId(x);

                    // Анлок рецептов заочно
                    return
                        !string.IsNullOrEmpty(itemId)
                        && !IgPlayerProfile.i.IsViewShopItem(itemId, false);
                });

        // Buttons are filled by position, so button idBtn shows validRecipes[idBtn], and hidden
        // buttons are skipped.
        ResizeList(validRecipes == null ? 0 : validRecipes.Length);

        for (int idBtn = 0; idBtn < allButtons.Length; idBtn++)
        {
            if (allButtons[idBtn].IsHidden)
            {
                continue;
            }

            allButtons[idBtn].SetInfo(validRecipes[idBtn]);
        }

        // Keeps the current selection if it is still listed, otherwise picks the first recipe.
        // With an empty list, the previous selection is left untouched.
        if ((validRecipes != null)
            && (validRecipes.Length > 0)
            && !IgUtils.ArrayContains(
                validRecipes,
                SelectedRecipe))
        {
            SelectedRecipe = validRecipes[0];
        }
    }

    protected override void OnClickButton(int id)
    {
        if (!wasStarted
            || (id < 0)
            || (allButtons == null)
            || (id >= allButtons.Length))
        {
            return;
        }

        RecipeListButton newButton = allButtons[id];
        // Clicking the already selected button does nothing, so onSelectRecipe fires only on real
        // changes.
        if ((newButton != null) && (newButton == SelectedButton))
        {
            return;
        }

        base.OnClickButton(id);

        SelectedRecipe = newButton.recipe;
        if (onSelectRecipe != null)
        {
            onSelectRecipe();
        }
    }

	#endregion

	#region Nested

    [ComponentsAllToGet]
    public class RecipeListButton
        : IgDragableScrollList<IgShopListRecipeItem.RecipeListButton>.ButtonElement
    {
        public IgDatabase.Recipe recipe { get; private set; }

        private IgAutoSetupIcon itemIcon;
        private IgAutoSetupIcon itemRecipeTo;
        private SpriteText kolvoItemRecipeFrom;
        private SpriteText kolvoItemRecipeTo;
        private SpriteText moneyRecipeTo;
        private IgAutoSetupIcon moneyRecipeToIcon;
        private SpriteText unknowItemRecipeTo;
        private PackedSprite convertArrow;
        private SpriteText countFromItems;
        private SpriteText countToItems;

        private Action<int, IgDatabase.Recipe> onClick;

        /// <summary>
        /// Count texts use grayConvertColor when the recipe cannot be crafted now, and the green
        /// convertColor when it can.
        /// </summary>
        private static readonly Color grayConvertColor =
            new Color(0.6f, 0.6f, 0.6f, 1.0f);
        private static readonly Color convertColor =
            new Color32(72, 132, 0, 255);
        /// <summary>
        /// Arrow height from the prefab, saved at Initialization so the arrow can be collapsed to
        /// zero height and restored.
        /// </summary>
        private float arrowHeight = 10.0f;

        public override bool Initialization(GameObject parent)
        {
            if (!base.Initialization(parent))
            {
                return false;
            }

            arrowHeight = convertArrow.height;

            return true;
        }

        /// <summary>
        /// Hiding clears every icon and text and collapses the arrow, so a reused button shows
        /// nothing stale. Showing leaves the content to SetInfo.
        /// </summary>
        public override void SetVisibility(bool hide)
        {
            base.SetVisibility(hide);

            if (!hide)
            {
                return;
            }

            itemIcon.SetupEmptyIcon();
            itemRecipeTo.SetupEmptyIcon();
            moneyRecipeToIcon.SetupEmptyIcon();

            kolvoItemRecipeFrom.Text = string.Empty;
            kolvoItemRecipeTo.Text = string.Empty;
            moneyRecipeTo.Text = string.Empty;
            unknowItemRecipeTo.Text = string.Empty;

            convertArrow.SetSize(
                convertArrow.width,
                0.0f);

            countFromItems.Text = string.Empty;
            countToItems.Text = string.Empty;
        }

        public void SetInfo(IgDatabase.Recipe validRecipe)
        {
            recipe = validRecipe;

            // The source item drives the main icon and the player's available count of it. The
            // icon falls back to "EMPTY" when the recipe has no item input.
            string resultId = GetSourceItemId(validRecipe);

            itemIcon.SetupIcon(
                !string.IsNullOrEmpty(resultId)
                ? resultId
                : "EMPTY");

            countFromItems.Text =
                !string.IsNullOrEmpty(resultId)
                ? IgPlayerProfile.i.GetAvailableShopItemCount(
                    resultId).ToString()
                : string.Empty;

            // One craftability check colours both count texts and sets the arrow height: 0 when
            // the recipe cannot be crafted, arrowHeight when it can.
            bool isRecipe = IgShopListRecipeItem.RecipeListButton.CanRecipe(
                validRecipe);

            kolvoItemRecipeFrom.SetColorRGB(
                !isRecipe
                ? grayConvertColor
                : convertColor);
            kolvoItemRecipeTo.SetColorRGB(
                !isRecipe
                ? grayConvertColor
                : convertColor);

            convertArrow.SetSize(
                convertArrow.width,
                !isRecipe
                ? 0.0f
                : arrowHeight);

            // These loops do not stop at the first match, so with several item entries the last
            // one's count is shown.
            for (int i = 0; i < validRecipe.RecipeFrom.Length; i++)
            {
                if (validRecipe.RecipeFrom[i]
                    is IgDatabase.Recipe.ItemRecipe)
                {
                    kolvoItemRecipeFrom.Text =
                        validRecipe.RecipeFrom[i].count.ToString();
                }
            }

            for (int i = 0; i < validRecipe.RecipeTo.Length; i++)
            {
                if (validRecipe.RecipeTo[i]
                    is IgDatabase.Recipe.ItemRecipe)
                {
                    kolvoItemRecipeTo.Text =
                        validRecipe.RecipeTo[i].count.ToString();
                }
            }

            // Resets the result-side fields before filling them, since the same button is reused
            // for other recipes.
            moneyRecipeTo.Text = " ";
            unknowItemRecipeTo.Text = " ";
            moneyRecipeToIcon.SetupEmptyIcon();

            countToItems.Text = string.Empty;

            string resultItemId = GetResultItemId(validRecipe);
            if (!string.IsNullOrEmpty(resultItemId))
            {
                // A viewed result item shows normally with its available count. An unviewed one
                // shows as a contour with a question mark.
                if (IgPlayerProfile.i.IsViewShopItem(resultItemId, false))
                {
                    itemRecipeTo.contourRegim = false;
                    unknowItemRecipeTo.Text = " ";

                    countToItems.Text = IgPlayerProfile.i.
                        GetAvailableShopItemCount(resultItemId).ToString();
                }
                else
                {
                    itemRecipeTo.contourRegim = true;
                    unknowItemRecipeTo.Text = "?";
                }

                itemRecipeTo.SetupIcon(resultItemId);
            }

            for (int i = 0; i < validRecipe.RecipeTo.Length; i++)
            {
                IgDatabase.Recipe.AbstractRecipe recip = validRecipe.RecipeTo[i];
                if (recip
                    is IgDatabase.Recipe.CurrencyRecipe
                    && recip.count > 0)
                {
                    IgDatabase.Recipe.CurrencyRecipe recipCurr =
                        recip as IgDatabase.Recipe.CurrencyRecipe;

                    moneyRecipeTo.Text = recip.count.ToString();

                    // Coins get an icon chosen by amount through GetCoinsTag, and every other
                    // currency shows the Gems icon. Only entries with a positive count are shown,
                    // and the last one wins.
                    if (recipCurr.price.curr == IgCurrency.Coins)
                    {
                        moneyRecipeToIcon.SetupIcon(
                            IgChestStorage
                            .GetCoinsTag(recip.count));
                    }
                    else
                    {
                        moneyRecipeToIcon.SetupCurrencyIcon(
                            IgCurrency.Gems);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id of the first item entry in RecipeTo. Returns null for a null recipe or
        /// for one that yields only currency.
        /// </summary>
        public static string GetResultItemId(IgDatabase.Recipe validRecipe)
        {
            if (validRecipe == null)
            {
                return null;
            }

            for (int i = 0; i < validRecipe.RecipeTo.Length; i++)
            {
                if (validRecipe.RecipeTo[i]
                    is IgDatabase.Recipe.ItemRecipe)
                {
                    return validRecipe.RecipeTo[i].id;
                }
            }

            return null;
        }

        /// <summary>
        /// Same as GetResultItemId, but over the RecipeFrom inputs.
        /// </summary>
        public static string GetSourceItemId(IgDatabase.Recipe validRecipe)
        {
            if (validRecipe == null)
            {
                return null;
            }

            for (int i = 0; i < validRecipe.RecipeFrom.Length; i++)
            {
                if (validRecipe.RecipeFrom[i]
                    is IgDatabase.Recipe.ItemRecipe)
                {
                    return validRecipe.RecipeFrom[i].id;
                }
            }

            return null;
        }

        /// <summary>
        /// Craftable only when both the currency and the item inputs are covered. A null recipe
        /// gives false.
        /// </summary>
        public static bool CanRecipe(IgDatabase.Recipe validRecipe)
        {
            return CanRecipeMoney(validRecipe)
                && CanRecipeItem(validRecipe);
        }

        /// <summary>
        /// Price of the first currency input, or null when the recipe costs no currency.
        /// </summary>
        public static IgCurrencyConverter.Price GetRecipePrice(
            IgDatabase.Recipe validRecipe)
        {
            for (int i = 0; i < validRecipe.RecipeFrom.Length; i++)
            {
                if (validRecipe.RecipeFrom[i]
                    is IgDatabase.Recipe.CurrencyRecipe)
                {
                    IgDatabase.Recipe.CurrencyRecipe recip =
                        validRecipe.RecipeFrom[i]
                        as IgDatabase.Recipe.CurrencyRecipe;
                    return recip.price;
                }
            }

            return null;
        }

        /// <summary>
        /// False at the first currency input whose price IgCurrencyConverter.CheckCurrency rejects.
        /// A recipe with no currency inputs passes.
        /// </summary>
        public static bool CanRecipeMoney(IgDatabase.Recipe validRecipe)
        {
            if (validRecipe == null)
            {
                return false;
            }

            for (int i = 0; i < validRecipe.RecipeFrom.Length; i++)
            {
                if (validRecipe.RecipeFrom[i]
                        is IgDatabase.Recipe.CurrencyRecipe
                    && !IgCurrencyConverter.CheckCurrency(
                        (validRecipe.RecipeFrom[i]
                            as IgDatabase.Recipe.CurrencyRecipe).price))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// False when any item input needs more than the player has. Example: an input of count 3
        /// fails with 2 available and passes with 3. A recipe with no item inputs gives true.
        /// </summary>
        public static bool CanRecipeItem(IgDatabase.Recipe validRecipe)
        {
            if (validRecipe == null)
            {
                return false;
            }

            for (int i = 0; i < validRecipe.RecipeFrom.Length; i++)
            {
                if (validRecipe.RecipeFrom[i] is IgDatabase.Recipe.ItemRecipe
                    && IgPlayerProfile.i.GetAvailableShopItemCount(
                        validRecipe.RecipeFrom[i].id)
                    < validRecipe.RecipeFrom[i].count)
                {
                    return false;
                }
            }

            return true;
        }
    }

	#endregion
}
