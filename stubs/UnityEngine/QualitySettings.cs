// Stand-in for UnityEngine.QualitySettings (Unity engine): the game project's three quality levels (IgGameOptions names them), starting at the middle one; the current one and the antialiasing held; they change nothing.
using System;

namespace UnityEngine
{
	public sealed class QualitySettings
	{
		static readonly string[] levelNames = { "Android Fast", "Android", "Android Good" };
		static int level = 1;
		static int samples;

		public static string[] names
		{
			get { return (string[])levelNames.Clone(); }
		}

		public static int antiAliasing
		{
			get { return samples; }
			set { samples = value; }
		}

		// Back to the starting level (between tests)
		internal static void Reset()
		{
			level = 1;
			samples = 0;
		}

		public static int GetQualityLevel()
		{
			return level;
		}

		/// <summary>
		/// Only the index is kept; Unity also applies the level's settings.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = Math.Max(0, Math.Min(levelNames.Length - 1, index));
		}

		public static void IncreaseLevel(bool applyExpensiveChanges)
		{
			SetQualityLevel(level + 1, applyExpensiveChanges);
		}

		public static void DecreaseLevel(bool applyExpensiveChanges)
		{
			SetQualityLevel(level - 1, applyExpensiveChanges);
		}
	}
}
