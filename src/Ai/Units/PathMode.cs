namespace LORROTEC.FendeTia.Ai.Units
{
	/// <summary>
	/// Ground movement is the only mode defined.
	/// </summary>
	public enum PathMode
	{
		GROUND,
	}
}
