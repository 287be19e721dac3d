/*
 * Each LateUpdate tints this object's sprite or sprite text mesh by multiplying spriteColor with
 * the component's own color. This lets an animation of spriteColor drive the tint, and it also
 * runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IgSpriteRootAnimation : MonoBehaviour
{
    public bool animated = true;
    private SpriteRoot sr;
    private SpriteText st;
    public bool textAnimation = false;
    public Color spriteColor = Color.white;
    public Animation animationCheck;
    private bool needLastUpdate = false;

    void Start()
    {
        // Both components are looked up once here; either may be null, and each is handled on its
        // own below.
        sr = gameObject.GetComponentIfExist<SpriteRoot>();
        st = gameObject.GetComponentIfExist<SpriteText>();
    }

    void LateUpdate()
    {
        if (animated && (sr != null || st != null))
        {
            // update current frame instead of next frame
            if (!needLastUpdate && Application.isPlaying && animationCheck != null && !animationCheck.isPlaying)
            {
                needLastUpdate = true;
                return;
            }
            needLastUpdate = false;

            if (sr != null && sr.renderer != null && sr.renderer.enabled)
                sr.SetMeshColor(spriteColor * sr.color);
            if (st != null && st.renderer != null && st.renderer.enabled)
                st.SetMeshColor(spriteColor * st.color);
        }
    }
}
