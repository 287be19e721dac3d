/*
 * Declares an empty component with no members, listed under the IG component menu.
 */
using UnityEngine;

[AddComponentMenu("IG/IgAudioSourceStarter")]
public class IgAudioSourceStarter : MonoBehaviour {
}
