/// <summary>
/// Timer whose checkpoint and reset calls take a name and do nothing.
/// </summary>
public class IgDebugTimer {
	public void Checkpoint(string name) {}
	public void Reset(string name) {}
}
