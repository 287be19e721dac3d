/*
 * On start, loads the debug game only when the debug check passes.
 */
using UnityEngine;

public class DebugLoadGame : MonoBehaviour
{
	void Start()
	{
		if (IgGame.DebugCheckGame())
			IgGame.DebugLoadGame();
	}
}
