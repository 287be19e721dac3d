/*
 * On Start, dismisses the loading UI if one has been instantiated; the other handlers are empty.
 */
using UnityEngine;

public class Igtestscript : MonoBehaviour
{
	public void Awake()
	{
	}
	
	public void Start()
	{
		if (IgLoadingUI.isInstantiated)
		{
			IgLoadingUI.i.Dismiss();
		}
	}
	
	void OnEnable()
	{
	}
}
