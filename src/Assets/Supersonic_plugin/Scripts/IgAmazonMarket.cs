/*
 * IgOpenIABMarket subclass whose items-list file is amazon.txt.
 */
using UnityEngine;

public class IgAmazonMarket : IgOpenIABMarket
{
    public const string itemsListFileName = "amazon.txt";
}
