/// <summary>
/// Limits the difficulty enum to the range CASUAL..HARD and converts between enum values and
/// zero-based indexes offset by min. Count is the number of values in that range.
/// </summary>
public class IgMissionDifficultyLim
{
	public static readonly IgMissionDifficulty min = IgMissionDifficulty.CASUAL;
	public static readonly IgMissionDifficulty max = IgMissionDifficulty.HARD;
}

public class IgMissionDifficultyIndex
{
	public static readonly int Count = (int)IgMissionDifficultyLim.max - (int)IgMissionDifficultyLim.min + 1;
	int idx;
	public IgMissionDifficultyIndex(int i) { this.idx = i; }
	public override string ToString() { return this.idx.ToString(); }
	public static implicit operator int(IgMissionDifficultyIndex i) { return i.idx; }
	/// <summary>
	/// For example, index 0 casts to CASUAL and HARD casts to index Count - 1.
	/// </summary>
	public static explicit operator IgMissionDifficulty(IgMissionDifficultyIndex i) { return (IgMissionDifficulty)((int)i + (int)IgMissionDifficultyLim.min); }
	public static explicit operator IgMissionDifficultyIndex(IgMissionDifficulty d) { return new IgMissionDifficultyIndex((int)d - (int)IgMissionDifficultyLim.min); }
}
