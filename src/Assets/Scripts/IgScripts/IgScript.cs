using UnityEngine;

// Base of the game's scripted scene objects
public class IgScript : MonoBehaviour
{
}
