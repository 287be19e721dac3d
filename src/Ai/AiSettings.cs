namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// Settings shared by all the AI of a mission; IgAi fills them in.
	/// </summary>
	public class AiSettings
	{
		/// <summary>
		/// Difficulty levels the AI compares the mission difficulty with.
		/// </summary>
		public static class DifficultyLevel
		{
			public const IgMissionDifficulty Easy = IgMissionDifficulty.EASY;
		}

		/// <summary>
		/// One instance shared by every team and service. MainAi sets IsAiTurn when an AI team
		/// starts its turn and clears it when the team completes it.
		/// </summary>
		private static readonly AiSettings _instance = new AiSettings();

		public static AiSettings Instance
		{
			get { return _instance; }
		}

		/// <summary> Difficulty of the mission </summary>
		public IgMissionDifficulty Difficulty { get; set; }

		/// <summary> How many times longer than the path that ignores units the real path may be and still be taken </summary>
		public float DumbPathCriteria { get; set; }

		public bool DrawPerception { get; set; }

		public bool ShowDebugInfo { get; set; }

		/// <summary> An AI team is playing its turn </summary>
		public bool IsAiTurn { get; set; }
	}
}
