using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	// An icon of the icon sets (IgIconsManager) on a uGUI Image: the image takes a sprite cut from the set's
	// texture at the icon's place, and the material of the wanted look (plain, grey, contour)
	[RequireComponent(typeof(Image))]
	public class AutoSetupImage : IgAutoSetupIconAbstract<Image> {
		static readonly Dictionary<string, UnityEngine.Sprite> sprites = new Dictionary<string, UnityEngine.Sprite>();

		protected override void SetupIcon(Image image, IgIconDesc desc) {
			Apply(image, desc, desc.material);
		}

		protected override void SetupGrayscaleIcon(Image image, IgIconDesc desc) {
			Apply(image, desc, desc.grayscaleMaterial);
		}

		protected override void SetupGrayscaleAlphaIcon(Image image, IgIconDesc desc) {
			Apply(image, desc, desc.grayscaleMaterialAlpha != null ? desc.grayscaleMaterialAlpha : desc.grayscaleMaterial);
		}

		protected override void SetupContourIcon(Image image, IgIconDesc desc) {
			Apply(image, desc, desc.contourMaterial != null ? desc.contourMaterial : desc.material);
		}

		protected override void SetupContourGrayscaleIcon(Image image, IgIconDesc desc) {
			Apply(image, desc, desc.contourGrayScaleMaterial != null ? desc.contourGrayScaleMaterial : desc.grayscaleMaterial);
		}

		static void Apply(Image image, IgIconDesc desc, Material material) {
			image.sprite = MakeSprite(desc);
			image.material = material;
		}

		// One sprite for each icon of a texture
		static UnityEngine.Sprite MakeSprite(IgIconDesc desc) {
			Texture2D texture = desc.material != null ? desc.material.mainTexture as Texture2D : null;
			if (texture == null)
				return null;
			Rect rect = new Rect(desc.uv.x * texture.width, desc.uv.y * texture.height, desc.uv.width * texture.width, desc.uv.height * texture.height);
			string key = texture.GetInstanceID() + ":" + rect;
			UnityEngine.Sprite sprite;
			if (!sprites.TryGetValue(key, out sprite) || sprite == null) {
				sprite = UnityEngine.Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
				sprites[key] = sprite;
			}
			return sprite;
		}
	}
}
