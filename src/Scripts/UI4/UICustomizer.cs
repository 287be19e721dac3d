/*
 * Holds inspector-set lists of colors and sprites keyed by string id and looks them up by id,
 * ignoring case. As a singleton behaviour, it gives the UI one shared place for these styling
 * values.
 */
using System;
using UnityEngine;

namespace UI4 {
	public class UICustomizer : IgSingletonMonoBehaviour<UICustomizer> {
		[SerializeField]
		private UICustomizer.StoredColor[] colors = new UICustomizer.StoredColor[0];
		[SerializeField]
		private UICustomizer.StoredSprite[] sprites = new UICustomizer.StoredSprite[0];

		public UnityEngine.Color Color(string id) {
			UnityEngine.Color color = UnityEngine.Color.white;
			int i = -1;
			// Both the id and the stored ids are uppercased, so "Title" and "TITLE" match. With
			// duplicate ids, FindIndex returns the first entry, and an unknown id yields white.
			id = id.ToUpper();
			if(this.colors != null && this.colors.Length > 0) {
				i = Array.FindIndex<UICustomizer.StoredColor>(this.colors, (UICustomizer.StoredColor x) => {
					return x.id.ToUpper() == id;
				});
			}
			if(i != -1) {
				color = this.colors[i].color;
			}
			return color;
		}

		public UnityEngine.Sprite Sprite(string id) {
			int i = -1;
			id = id.ToUpper();
			if(this.sprites != null && this.sprites.Length > 0) {
				i = Array.FindIndex<UICustomizer.StoredSprite>(this.sprites, (UICustomizer.StoredSprite x) => {
					return x.id.ToUpper() == id;
				});
			}
			// Unlike Color, a missing id gives null rather than a default, so callers must handle
			// that.
			if(i != -1) {
				return this.sprites[i].sprite;
			}
			return null;
		}

		[Serializable]
		private class StoredColor {
			public StoredColor() {
			}

			public string id = string.Empty;
			public UnityEngine.Color color = UnityEngine.Color.white;
		}

		[Serializable]
		private class StoredSprite {
			public StoredSprite() {
			}

			public UnityEngine.Sprite sprite;
			public string id = string.Empty;
		}
	}
}
