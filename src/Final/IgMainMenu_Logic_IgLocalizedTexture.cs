using UnityEngine;

public class IgMainMenu_Logic_IgLocalizedTexture : MonoBehaviour
{
    [System.Serializable]
    public class Localized
    {
        public GameObject pr;

        [HideInInspector]
        public GameObject go;
        public int state = -1;
    }
    public bool isButton  = false;
    public int boxColliderX, boxColliderY;

    public GameObject parent;
	public MonoBehaviour scriptWithMethodToInvoke = null;
    public string methodToInvoke;

    public Localized[] lt;
    bool wasAwake = false;

    // Use this for initialization
    void Awake()
    {
        StandartShow();
    }

    private void myAwake()
    {
        if (isButton)
        {
            BoxCollider bc = parent.AddComponent<BoxCollider>();
            IgInvisibleControl iic = parent.AddComponent<IgInvisibleControl>();

            // An explicit size is used only when both values are positive; otherwise the sprite's
            // own size applies.
            if (boxColliderX > 0 && boxColliderY > 0)
                bc.size = new Vector3(boxColliderX, boxColliderY, 1);
            else
            {
                PackedSprite ps = parent.GetComponentInChildren<PackedSprite>();
                bc.size = new Vector3(ps.width, ps.height, 1); ;
            }

            iic.AddInputDelegate(OnInput);
        }

        wasAwake = true;
    }

    public void StandartShow()
    {
        // lt is indexed ENGLISH 0, RUSSIAN 1, FRENCH 2. Any other language shows nothing.
        if(IgSingletonClassic<IgGameOptions>.instance.language == "ENGLISH")
            Show(0);
        if (IgSingletonClassic<IgGameOptions>.instance.language == "RUSSIAN")
            Show(1);
        if (IgSingletonClassic<IgGameOptions>.instance.language == "FRENCH")
            Show(2);

        // Runs after Show because the fallback collider size is read from the sprite instance just
        // created. The flag keeps the collider and input delegate from being added twice.
        if (!wasAwake)
            myAwake();
    }

    public void StandartHide()
    {
        Util.SetActiveRecursivelySafe(parent, false);
    }

    public void StandartBack()
    {
    }

    private void Show(int i)
    {
        // A bad index, empty prefab or missing parent leaves the current instance in place.
        if (i >= lt.Length)
            return;

        if (lt[i].pr == null)
            return;

        if (parent == null)
            return;

        // Only one language's instance may exist under the parent.
        for (int j = 0; j < lt.Length; j++)
            if (lt[j].go != null)
                Destroy(lt[j].go);

        lt[i].go = Radical.AddChild(parent, lt[i].pr.transform);

        // A negative state keeps the prefab's own sprite state.
        if (lt[i].state >= 0)
        {
            lt[i].go.GetComponentInChildren<PackedSprite>().SetState( lt[i].state);
        }

        // Reapplies the parent's active state so the new child matches it.
        Util.SetActiveRecursivelySafe(parent, Util.IsActiveSafe(parent));
    }
    
    private void OnInput(ref POINTER_INFO ptr)
    {
        POINTER_INFO.INPUT_EVENT evt = ptr.evt;
        switch (evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                {
					if(scriptWithMethodToInvoke != null)
						scriptWithMethodToInvoke.Invoke(methodToInvoke, 0);
                    break;
                }
        }
    }

    public void ExampleInvoke()
    {
    }
}
