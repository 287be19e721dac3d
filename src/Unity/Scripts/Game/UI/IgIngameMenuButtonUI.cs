/*
 * Holds the input helper for one in-game menu button.
 */
using UnityEngine;

public class IgIngameMenuButtonUI : MonoBehaviour
{
	public IgGUIInputHelper button;
}
