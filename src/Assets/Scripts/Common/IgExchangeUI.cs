/*
 * Declares inspector references for an exchange screen, but Awake destroys its own GameObject at
 * once and returns false to the singleton base.
 */
using UnityEngine;

public class IgExchangeUI : IgSingletonMonoBehaviour<IgExchangeUI>
{
	public GameObject buttonPrefab;
	public IgGUIInputHelper backButton;
	public IgGUIInputHelper exchangeButton;

	public UIPanel parentPanel;
	public UIPanel[] otherElements;
	public UIScrollList scroll;

	public GameObject tSAPrefab;
	public GameObject scrollArrowsParent_1;

	public override bool Awake()
	{
		Destroy(gameObject);
		return false;
	}
}
