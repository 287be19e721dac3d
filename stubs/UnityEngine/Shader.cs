// Stand-in for UnityEngine.Shader (Unity engine): an art asset that is never shipped; Find gives one shader object a name, so materials can compare shaders. Keywords and LOD are held and change nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly HashSet<string> keywords = new HashSet<string>();

		public int maximumLOD = 2147483647;

		internal Shader()
		{
		}

		public static int globalMaximumLOD = 2147483647;

		// Forgets the found shaders, keywords and LOD (between tests)
		internal static void Reset()
		{
			found.Clear();
			keywords.Clear();
			globalMaximumLOD = 2147483647;
		}

		public static Shader Find(string name)
		{
			Shader shader;
			if(!found.TryGetValue(name ?? "", out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name ?? "";
				found[shader.name] = shader;
			}
			return shader;
		}

		public static void EnableKeyword(string keyword)
		{
			keywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			keywords.Remove(keyword);
		}
	}
}
