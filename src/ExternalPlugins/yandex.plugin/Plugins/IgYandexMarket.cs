/*
 * IgOpenIABMarket subclass whose items-list file is yandex.txt.
 */
using UnityEngine;

public class IgYandexMarket : IgOpenIABMarket
{
    public const string itemsListFileName = "yandex.txt";
}
