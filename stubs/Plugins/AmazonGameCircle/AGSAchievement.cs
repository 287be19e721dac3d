// Stand-in for Amazon GameCircle's AGSAchievement (outside service): one achievement as the service reports it.
public class AGSAchievement
{
	public string id;
	public string title;
	public float progress;
	public bool isHidden;
	public bool isUnlocked;
}
