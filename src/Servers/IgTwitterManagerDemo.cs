/*
 * Debug OnGUI panel that drives the manager's PIN login: it shows a waiting label or the user
 * name, a PIN text field, a button that starts login, and a button that sends the typed PIN.
 */
using UnityEngine;
using Twitter;

public class IgTwitterManagerDemo : MonoBehaviour
{
    private string twitterPin = string.Empty;
    private bool successLogin;

    private void OnGUI()
    {
        // While a request is in progress, it returns early so no buttons are drawn.
        if(IgSingletonMonoBehaviourAuto<IgTwitterManager>.i.isWaiting)
        {
            GUI.Label(new Rect(10, 110, Screen.width - 10, 25), "Waiting");
            return; 
        }
        else
        {
		    GUI.Label(new Rect(10, 110, Screen.width - 10, 25), IgSingletonMonoBehaviourAuto<IgTwitterManager>.i.loggedIn ? "User: " + IgSingletonMonoBehaviourAuto<IgTwitterManager>.i.userName : "not logged");
            twitterPin = GUI.TextField(new Rect(10, 140, 200, 25), twitterPin);
        }

        if (GUI.Button(new Rect(10, 10, 150, 80), "Start Login"))
        {
            IgSingletonMonoBehaviourAuto<IgTwitterManager>.i.Login((x) =>
                {
                    successLogin = x;
                }
                );
        }
        // successLogin comes from the Login callback, so Send PIN appears only after the
        // authorization page has been opened.
        if (successLogin && GUI.Button(new Rect(210, 10, 150, 80), "Send PIN"))
        {
            IgSingletonMonoBehaviourAuto<IgTwitterManager>.i.PinClick((x) =>
                {
                    return;
                }, twitterPin);
        }
    }
}
