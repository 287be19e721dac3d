using UnityEngine;

public class IgMainMenu_Test_Video : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        Handheld.PlayFullScreenMovie("sample_iTunes.mov", Color.black, FullScreenMovieControlMode.CancelOnInput);
	}    
}
