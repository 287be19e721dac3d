/*
 * Switches a SimpleSprite between two layouts. In the small layout (ssRegim true) the collider is
 * on, bleed compensation applies, and the sprite shows a smallSize area from lowerLeftPixel at the
 * local origin with unit scale. In the big layout the collider is off, and the sprite is set to
 * 1024 by 1024 at offsetBig and scaled through the GUI manager. Awake caches the components, and
 * Start applies ssRegim in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IgSimpleSpriteResizer
    : MonoBehaviour
{
	#region Variables

    private SimpleSprite sprite;
    private MeshRenderer mrend;

    public Vector2 smallSize = new Vector2(880, 580);
    public Vector2 lowerLeftPixel = new Vector2(0, 100);
    public Vector2 bleedCompensation = new Vector2(72, 222);
    public Vector3 offsetBig = Vector3.zero;

    public bool ssRegim = true;
	#endregion

	#region Methods

    private void Awake()
    {
        sprite = gameObject.GetComponent<SimpleSprite>();
        mrend = gameObject.GetComponent<MeshRenderer>();
    }

    private void Start()
    {
        if (Application.isPlaying)
        {
            SetRegim(ssRegim);
        }
    }

    public void SetRegim(bool r)
    {
        // The mode is stored before the component check, so even an early call sets what Start
        // later applies.
        ssRegim = r;

        if (sprite == null
            || mrend == null
            || mrend.material == null)
        {
            return;
        }

        if (ssRegim)
        {
            if (sprite.collider != null)
            {
                sprite.collider.enabled = true;
            }

            sprite.SetBleedCompensation(bleedCompensation);
            sprite.Setup(
                smallSize.x,
                smallSize.y,
                lowerLeftPixel,
                sprite.pixelDimensions,
                mrend.material);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            if (sprite.collider != null)
            {
                sprite.collider.enabled = false;
            }

            sprite.SetBleedCompensation(Vector2.zero);
            sprite.Setup(
                1024, 1024,
                Vector3.zero, sprite.pixelDimensions);
            gameObject.transform.localPosition = offsetBig;
            IgSingletonMonoBehaviour<IgGUIManager>.instance.SetSpriteScale(
                sprite,
                0.1f);
        }
    }
	#endregion
}
