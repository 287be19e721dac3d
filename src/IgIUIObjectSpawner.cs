/*
 * Spawns a prefab as a child on Awake and hooks it into a UI container. It then caches the first
 * UI object and the first input helper found beneath this object. Subclasses can react to the
 * object's input by overriding InputFunction.
 */
using UnityEngine;


public class IgIUIObjectSpawner : MonoBehaviour
{
    public bool Spawned { get { return uiobject != null; } }

    public GameObject   animationContainer;

    public GameObject   objectPrefab;

    bool    wasAwake = false;

    public bool SpawnInEditor = true;
    public bool SpawnOnAndroid = false;
    public bool SpawnOnIPhone = true;
    public bool SpawnOnWindows = false;

    [HideInInspector]
    public IUIObject    uiobject;

    [HideInInspector]
    public IgGUIInputHelper   helper;
    void Awake()
    {

        // Guarded so that a second Awake call does nothing.
        if(wasAwake)
            return;

        wasAwake = true;

        if(objectPrefab==null)
            return;
        bool spawn = false;
        
        // Only SpawnOnAndroid decides whether the prefab is spawned.
        spawn = SpawnOnAndroid;

        if(spawn)
        {
            GameObject uios = Radical.AddChild(gameObject, objectPrefab.transform);

            if(animationContainer!=null)
            {
                // The spawned object joins the first component on animationContainer that is an
                // IUIContainer with a non-null Container; the loop stops there.
                Component[]  containers = animationContainer.gameObject.GetComponents(typeof(Component));
                foreach(Component i in containers)
                {
                    IUIContainer uic = i as IUIContainer;
                    if((uic != null)&&(uic.Container!=null))
                    {
                        uic.AddChild(uios);
                        break;
                    }
                }
            }

            // Scans all children, inactive ones included, and keeps the first IUIObject,
            // registering InputFunction on it, and the first IgGUIInputHelper; Spawned turns true
            // once a UI object is found.
            Component[] components = gameObject.GetComponentsInChildren(typeof(Component), true);
            if(components == null || components.Length==0) return;

            for(int c = 0; c<components.Length; c++)
            {
                if(components[c] is IUIObject && uiobject==null)
                {
                    uiobject = components[c] as IUIObject;
                    uiobject.AddInputDelegate(this.InputFunction);
                }

                if(components[c] is IgGUIInputHelper && helper == null)
                {
                    helper = components[c] as IgGUIInputHelper;
                }
            }
        }
    }

    public virtual void InputFunction(ref POINTER_INFO ptr)
    {
    }

}
