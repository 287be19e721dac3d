 
/*
 * Shows the IgMinigame singleton on Start; OnRestart hides it, then shows it again.
 */
using UnityEngine; 

public class IgStartMinigame : MonoBehaviour 
{
    public IgStartMinigame()
    {
    }

    public void Start()
    {
        IgSingletonMonoBehaviour<IgMinigame>.i.Show();
    }

    private void OnRestart()
    {
        IgSingletonMonoBehaviour<IgMinigame>.i.Hide();
        IgSingletonMonoBehaviour<IgMinigame>.i.Show();
    }
}
