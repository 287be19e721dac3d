// Stand-in for UIAnchor (a placing component the game names only in [CompToInit(typeof(UIAnchor))], next to its EZ GUI indicators): a plain component with nothing the game calls.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
}
