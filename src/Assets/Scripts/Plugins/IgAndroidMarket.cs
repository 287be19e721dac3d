#if UNITY_ANDROID
#pragma warning disable 0672, 0618
using UnityEngine;

public class IgAndroidMarket : IgIMarket
{
    public const string itemsListFileName = "google.txt";

    private bool AllowJavaClass()
    {
        return true;
    }
}
#pragma warning restore 0672, 0618
#endif
