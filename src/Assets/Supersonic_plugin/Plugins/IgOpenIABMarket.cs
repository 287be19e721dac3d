/*
 * Market class that adds no members to IgIMarket. Other market classes derive from it.
 */
using UnityEngine;

public class IgOpenIABMarket : IgIMarket
{
}
