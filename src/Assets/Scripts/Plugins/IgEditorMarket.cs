/*
 * Market used in the editor, whose items-list file is editor.txt.
 */
using UnityEngine;


public class IgEditorMarket : IgIMarket
{
    public const string itemsListFileName = "editor.txt";
}
