/*
 * Singleton energy panel that hides its panel on its first Start and reports two visibility
 * states: IsShow for itself, and IsShowBuy, which is true only while a referenced IgEnergyList
 * exists and is shown. OnStartMission accepts every mission by returning true.
 */
using UnityEngine;

public class IgEnergyPanel : IgSingletonMonoBehaviour<IgEnergyPanel>
{
	public UIPanel panel;
	
	[SerializeField] private GameObject car_placement_start;
	[SerializeField] private GameObject car_placement_end;
	[SerializeField] private GameObject car_prefab;
	
	private IgAutoSetupIcon[] cars;
	[SerializeField] private SpriteText timer;
	
	[SerializeField] private IgGUIInputHelper button;
	
	[SerializeField] private GameObject list_placement;
	[SerializeField] private GameObject list_prefab;
	
	private IgEnergyList list;
	[HideInInspector] public IgDatabase.Mission storedMission;
	
	private bool wasStarted;
	
	private void Start()
	{
		if(wasStarted) {
			return;
		}
		wasStarted = true;
		
		IgGUIManager.SetStatePanel(panel, false, true);
		IsShow = false;
	}
	
	public bool IsShow { get; private set; }
	public bool IsShowBuy {
		get
		{
			return list != null && list.IsShow;
		}
	}
	
	public bool OnStartMission(IgDatabase.Mission mission)
	{
		return true;
	}
}
