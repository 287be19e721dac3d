using UnityEngine;

public abstract class IgGUIInputHelperAbstract : MonoBehaviour
{
}
