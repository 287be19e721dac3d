// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity uGUI): the base of the uGUI components, with the lifecycle messages as protected virtual methods.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		// Sent by RectTransform when the rect of this object changes size
		protected virtual void OnRectTransformDimensionsChange()
		{
		}
	}
}
