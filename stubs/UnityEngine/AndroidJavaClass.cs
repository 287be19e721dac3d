// Stand-in for UnityEngine.AndroidJavaClass (Unity engine): a Java class on Android; there is no Java here, so calls do nothing and answer the default value.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
		}
	}
}
