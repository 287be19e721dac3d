/*
 * Draws a four-corner highlight around the UI button being selected. Start builds one highlight
 * for each child whose name contains a SelectionType name. ProcessGameObject or SetSelection
 * records the target rectangle and the wanted highlight, and LateUpdate applies the change once
 * per frame by hiding the old highlight and placing the new one. The highlight is dropped whenever
 * the game options turn GUI selection off, input is locked or the mouse wheel moves.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	public class UISpecialSelection : IgSingletonMonoBehaviour<UISpecialSelection> {
		private UISpecialSelection.SelectionerInfo selectionSprite;
		private bool needChange;
		private UISpecialSelection.SelectionClass[] selections = new UISpecialSelection.SelectionClass[0];
		/// <summary>
		/// These are indexes into selections, and -1 means no highlight. nextSelection holds the
		/// choice until LateUpdate applies it.
		/// </summary>
		private int currentSelection = -1;
		private int nextSelection = -1;

		private void Start() {
			int childCount = base.transform.childCount;
			string[] names = Enum.GetNames(typeof(UISpecialSelection.SelectionType));
			Array values = Enum.GetValues(typeof(UISpecialSelection.SelectionType));
			for(int i = 0; i < childCount; i++) {
				Transform child = base.transform.GetChild(i);
				string childName = child.name.ToUpper();
				if(!string.IsNullOrEmpty(childName)) {
					UISpecialSelection.SelectionType selectionType = UISpecialSelection.SelectionType.TYPE_NONE;
					for(int j = 0; j < names.Length; j++) {
						// Type names overlap, so the largest matching value wins: a child named
						// SEL_TYPE_12 contains both TYPE_1 and TYPE_12 and gets TYPE_12.
						if(childName.Contains(names[j].ToUpper())) {
							UISpecialSelection.SelectionType t = (UISpecialSelection.SelectionType) values.GetValue(j);
							if(selectionType == UISpecialSelection.SelectionType.TYPE_NONE || t > selectionType) {
								selectionType = t;
							}
						}
					}
					if(selectionType != UISpecialSelection.SelectionType.TYPE_NONE) {
						UISpecialSelection.SelectionClass selectionClass = new UISpecialSelection.SelectionClass();
						selectionClass.parent = child.gameObject;
						selectionClass.selectionType = selectionType;
						selectionClass.Initial();
						IgUtils.ArrayAppend<UISpecialSelection.SelectionClass>(ref this.selections, selectionClass);
					}
				}
			}
		}

		public void SetSelection(UISpecialSelection.SelectionerInfo sr, UISpecialSelection.SelectionType st) {
			if(sr == null || st == UISpecialSelection.SelectionType.TYPE_NONE) {
				this.HideSelection(null);
			} else {
				// A type with no matching child falls back to the first highlight.
				this.nextSelection = Array.FindIndex<UISpecialSelection.SelectionClass>(this.selections, (UISpecialSelection.SelectionClass obj) => {
					return (obj.selectionType == st);
				});
				if(this.nextSelection == -1) {
					this.nextSelection = 0;
				}
				this.selectionSprite = sr;
				this.needChange = true;
			}
		}

		public void HideSelection(UISpecialSelection.SelectionerInfo sr) {
			// Does nothing when no highlight is shown, or when sr is given and describes a
			// different rectangle. A null sr hides whatever is shown.
			if((sr != null && !UISpecialSelection.SelectionerInfo.Compare(sr, this.selectionSprite)) || this.selectionSprite == null) {
				return;
			}
			this.selectionSprite = null;
			this.needChange = true;
		}

		private void LateUpdate() {
			// Any of these conditions clears the target, so a later highlight must be set again
			// through SetSelection.
			if(IgSingletonClassic<IgGameOptions>.isInstantiated && !IgSingletonClassic<IgGameOptions>.i.useGUISelection || this.selectionSprite == null || (IgSingletonMonoBehaviour<EventSystemExtensions>.isInstantiated && IgSingletonMonoBehaviour<EventSystemExtensions>.i.Locked(string.Empty)) || this.CheckMouseScrollWheel()) {
				this.selectionSprite = null;
				this.needChange = false;
				if(this.currentSelection == -1) {
					return;
				}
				this.selections[this.currentSelection].Hide();
				this.currentSelection = -1;
				this.nextSelection = -1;
				return;
			} else {
				// Changes are applied only here, so several SetSelection calls in one frame show
				// just the last one.
				if(!this.needChange) {
					return;
				}
				this.needChange = false;
				if(this.currentSelection != -1) {
					this.selections[this.currentSelection].Hide();
				}
				this.currentSelection = this.nextSelection;
				this.nextSelection = -1;
				if(this.currentSelection == -1) {
					return;
				}
				this.selections[this.currentSelection].Set(this.selectionSprite);
				return;
			}
		}

		private bool CheckMouseScrollWheel() {
			// Any wheel motion this frame counts, so scrolling hides the highlight.
			float axis = Input.GetAxis("Mouse ScrollWheel");
			return !Mathf.Approximately(axis, 0f);
		}

		public void ProcessGameObject(GameObject go) {
			if(go == null) {
				this.HideSelection(this.selectionSprite);
			} else {
				ButtonExtension component = go.GetComponent<ButtonExtension>();
				if(component == null || component.Locked) {
					this.HideSelection(this.selectionSprite);
				} else {
					RectTransform rectTransform = component.transform as RectTransform;
					// Rectangles under 1 unit wide or high get no highlight.
					if(rectTransform == null || Mathf.Abs(rectTransform.rect.width) < 1f || Mathf.Abs(rectTransform.rect.height) < 1f) {
						this.HideSelection(this.selectionSprite);
						return;
					}
					UISpecialSelection.SelectionerInfo sr = new UISpecialSelection.SelectionerInfo(rectTransform);
					this.SetSelection(sr, component.SelectionType);
				}
			}
		}

		public class SelectionerInfo {
			public Vector3 TopLeft;
			public Vector3 BottomRight;
			public GameObject gameObject;
			private object comparator;

			public SelectionerInfo() {
			}

			/// <summary>
			/// When the target's graphic is maskable, its rectangle is clipped against the nearest
			/// transform, itself or an ancestor, that carries a Mask. If none has one, the target's
			/// own rectangle is used.
			/// </summary>
			public SelectionerInfo(RectTransform tr) {
				MaskableGraphic graphic = tr.gameObject.GetComponentIfExist<MaskableGraphic>();
				RectTransform rectTransform = tr;
				if(graphic != null && graphic.maskable) {
					rectTransform = null;
					for(RectTransform current = tr; current != null; current = (current.parent as RectTransform)) {
						Mask mask = current.gameObject.GetComponentIfExist<Mask>();
						if(!(mask != null)) {
							continue;
						}
						rectTransform = (mask.transform as RectTransform);
						if(rectTransform != null) {
							break;
						}
					}
					if(rectTransform == null) {
						rectTransform = tr;
					}
				}
				this.gameObject = tr.gameObject;
				Vector3[] corners = new Vector3[4];
				Vector3[] maskCorners = new Vector3[4];
				// GetLocalCorners yields bottom-left, top-left, top-right and bottom-right, so
				// corners[0] and corners[2] are the lower-left and upper-right corners. TopLeft
				// therefore takes the larger lower-left values and BottomRight the smaller
				// upper-right values, giving the overlap of the two rectangles.
				tr.GetLocalCorners(corners);
				rectTransform.GetLocalCorners(maskCorners);
				Vector3 offset = tr.position - rectTransform.position;
				for(int i = 0; i < maskCorners.Length; i++) {
					maskCorners[i] -= offset;
				}
				this.TopLeft = new Vector3(Mathf.Max(corners[0].x, maskCorners[0].x), Mathf.Max(corners[0].y, maskCorners[0].y), 0f);
				this.BottomRight = new Vector3(Mathf.Min(corners[2].x, maskCorners[2].x), Mathf.Min(corners[2].y, maskCorners[2].y), 0f);
				this.comparator = tr;
			}

			/// <summary>
			/// Two infos match when they were built from the same transform and both stored corners
			/// lie within 1 unit of each other. Two nulls also match.
			/// </summary>
			public static bool Compare(UISpecialSelection.SelectionerInfo a, UISpecialSelection.SelectionerInfo b) {
				if(a == null && b == null) {
					return true;
				}
				if(a == null || b == null) {
					return false;
				}
				if(a.comparator != b.comparator) {
					return false;
				}
				Vector3 vector = a.TopLeft - b.TopLeft;
				return vector.magnitude < 1f && (a.BottomRight - b.BottomRight).magnitude < 1f;
			}
		}

		/// <summary>
		/// TYPE_NONE is -1, so every real type compares greater in Start.
		/// </summary>
		public enum SelectionType {
			TYPE_NONE = -1,
			TYPE_0,
			TYPE_1,
			TYPE_2,
			TYPE_3,
			TYPE_4,
			TYPE_5,
			TYPE_6,
			TYPE_7,
			TYPE_8,
			TYPE_9,
			TYPE_10,
			TYPE_11,
			TYPE_12,
			TYPE_13,
			TYPE_14,
			TYPE_15,
			TYPE_16,
			TYPE_17,
			TYPE_18,
			TYPE_19,
			TYPE_20,
			TYPE_21
		}

		private class SelectionClass {
			public GameObject parent;
			public UISpecialSelection.SelectionType selectionType;
			[NonSerialized]
			private GameObject[] corners = new GameObject[4];
			/// <summary>
			/// Fetches the corner markers under the parent by the names "0" to "3", then starts
			/// hidden.
			/// </summary>
			public void Initial() {
				for(int i = 0; i < this.corners.Length; i++) {
					this.corners[i] = IgGUIManager.GetComponent<Transform>(this.parent, i.ToString()).gameObject;
				}
				this.Hide();
			}

			public void Hide() {
				Util.SetActiveSafe(this.parent, false, true);
			}

			public void Set(UISpecialSelection.SelectionerInfo sr) {
				if(sr == null) {
					return;
				}
				this.parent.SetActive(true);
				Vector3 topLeft = sr.TopLeft;
				Vector3 bottomRight = sr.BottomRight;
				Vector3 position = sr.gameObject.transform.position;
				this.parent.gameObject.transform.position = position;
				// Min and max reorder the stored corners, so each marker takes a fixed corner
				// around the target's world position whatever the order of the stored values.
				this.corners[0].transform.position = position + new Vector3(Mathf.Min(topLeft.x, bottomRight.x), Mathf.Min(topLeft.y, bottomRight.y), 0f);
				this.corners[1].transform.position = position + new Vector3(Mathf.Min(topLeft.x, bottomRight.x), Mathf.Max(topLeft.y, bottomRight.y), 0f);
				this.corners[2].transform.position = position + new Vector3(Mathf.Max(topLeft.x, bottomRight.x), Mathf.Max(topLeft.y, bottomRight.y), 0f);
				this.corners[3].transform.position = position + new Vector3(Mathf.Max(topLeft.x, bottomRight.x), Mathf.Min(topLeft.y, bottomRight.y), 0f);
			}
		}
	}
}
