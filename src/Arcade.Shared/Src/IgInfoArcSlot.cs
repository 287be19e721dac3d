/*
 * A single item slot on the arc. Initial binds its prefab components, registers click input and
 * stores its index. SetIcon puts it into an empty active, equipped or inactive state. The owner
 * reads State, IsActive and TransportMode to decide what a tap does. SetTransportIcon draws a gray
 * preview until TrashIcon or the next SetIcon ends it.
 */
using UnityEngine;
using System;

public partial class IgInfoArc
{
	[Serializable]
	[ComponentsAllToGet]
	public class Slot : IgPrefabClassConstructor
	{
		[ComponentNotToGet]
		public GameObject obj;
		[HideInInspector]
		public IgGUIInputHelper button;
		UIPanel trashpanel;
		SimpleSprite icon;
		SimpleSprite green;
		PackedSprite[] eqs;
		
		public System.Action<int> slotCallBack;
		public System.Action<int> slotTrashCallBack;
		
		/// <summary>
		/// World position taken in Initial and put back whenever dragging ends.
		/// </summary>
		Vector3 orignPos;
		
		int index;
		public int Index
		{
			get
			{
				return index;
			}//get
		}//Index
		
		/// <summary>
		/// Id of the equipped item; it is empty when the slot is empty or inactive.
		/// </summary>
		string _state = string.Empty;
		public string State
		{
			get
			{
				return _state;
			}//get
		}//State
		
		bool isActive;
		public bool IsActive
		{
			get
			{
				return isActive;
			}//get
		}//IsActive

		bool hasItem;

		public void SetScale(float scale)
		{
			button.transform.localScale = new Vector3(scale, scale, 1);
		}//SetScale

		/// <summary>
		/// Always clears transport mode, and the button lock follows dead. The active-transition
		/// callback is replaced on each call and resets the scale to 1. Filled or inactive slots
		/// reset at once, while empty active ones are left for UpdateAnimatedSlots to scale.
		/// </summary>
		public void SetIcon( string state, bool act, bool isdrag, bool dead )
		{
			transportMode = false;
			if (act)
			{
				if (string.IsNullOrEmpty(state))
				{
					icon.gameObject.renderer.enabled = false;
					for (int i = 0; i < eqs.Length; ++i)
					{
						eqs[i].gameObject.renderer.enabled = false;
					}//for i
					green.gameObject.renderer.enabled = false;
					button.State = "active";
					_state = string.Empty;
					isDragable = false;
					isActive = true;
					hasItem = false;
				}
				else
				{
					for (int i = 0; i < eqs.Length; ++i)
					{
						eqs[i].gameObject.renderer.enabled = true;
					}//for i
					green.gameObject.renderer.enabled = true;
					
					var icondesc = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("BACK_ON_ITEM");
					IgIconsTools.SetupIcon(green, icondesc);
					
					icon.gameObject.renderer.enabled = true;
					icondesc = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(state);
					IgIconsTools.SetupIcon(icon, icondesc);
					
					_state = state;
					button.State = "equipped";
					isDragable = isdrag;
					isActive = true;
					hasItem = true;
				}//if
			}
			else
			{
				for (int i = 0; i < eqs.Length; ++i)
				{
					eqs[i].gameObject.renderer.enabled = false;
				}//for i
				green.gameObject.renderer.enabled = false;
				icon.gameObject.renderer.enabled = false;
				button.State = "notactive";
				_state = string.Empty;
				isDragable = false;
				isActive = false;
			}//if
			
			button.Lock = dead;
			
			button.onActiveTransition = () =>
			{
				SetScale(1.0f);
			};//button.onActiveTransition
			
			if (!IsEmptyAndActive())
			{
				SetScale(1.0f);
			}//if
		}//SetIcon
		
		bool transportMode;
		public bool TransportMode
		{
			get
			{
				return transportMode;
			}//get
		}//TransportMode
		
		/// <summary>
		/// Ignored on inactive slots. _state is left unchanged, so the slot still reports its real
		/// item while showing the grayscale preview of trid.
		/// </summary>
		public void SetTransportIcon(string trid)
		{
			if (!isActive) return;
			transportMode = true;
			
			var icondesc = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(trid);
			IgIconsTools.SetupGrayscaleIcon(icon, icondesc);
			
			icondesc = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("BACK_ON_ITEM");
			IgIconsTools.SetupGrayscaleIcon(green, icondesc);
			
			green.renderer.enabled = true;
			
			for (int i = 0; i < eqs.Length; ++i)
			{
				eqs[i].gameObject.renderer.enabled = true;
			}//for i
			icon.gameObject.renderer.enabled = true;
			
			button.State = "equipped";
		}//SetTransportIcon
		
		/// <summary>
		/// Ignored on inactive slots. Once the trash panel has come in, it is dismissed and the
		/// slot is redrawn from its stored state, which ends transport mode.
		/// </summary>
		public void TrashIcon()
		{
			if (!isActive) return;
			trashpanel.onBroughtIn += () =>
			{
				trashpanel.DismissImmediate();
				SetIcon(_state, isActive, _isDragable, button.Lock);
			};

			trashpanel.BringIn();
		}//TrashIcon
		
		public bool IsEmptyAndActive()
		{
			return isActive && !hasItem;
		}//IsEmptyAndActive
		
		/// <summary>
		/// Must run before any other member is used, since it binds the component fields. Dragging
		/// starts allowed only outside a game instance, yet the control's own dragging is switched
		/// off.
		/// </summary>
		public void Initial(int ind)
		{
			this.Initialization(obj);
			using (new TemporaryActivate(green.gameObject))
			{				
			}//tempActivate
			button.Control.AddInputDelegate(ClickFunction);
			button.Control.AddInputDelegate(DragnDropFunction);
			button.name = "sb" + ind;
			orignPos = button.gameObject.transform.position;
			isDragable = !IgGame.isInstantiated;
			button.Control.IsDraggable = false;
			eqs = obj.GetComponentsInChildren<PackedSprite>(true);
			index = ind;
		}//Initial
		
		/// <summary>
		/// Calls slotCallBack with this index on release or tap, only when the press began on this
		/// slot's control and no drag is under way.
		/// </summary>
		void ClickFunction( ref POINTER_INFO ptr )
		{
			if (isDragging) return;
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
			{
				if (ptr.pressObject == button.Control && slotCallBack != null)
				{
					slotCallBack(index);
				}//if
			}//if
		}//ClickFunction
		
		bool _isDragable = false;
		public bool isDragable
		{
			get
			{
				return _isDragable;
			}//get
			// Turning dragging off also ends any drag in progress.
			set
			{
				_isDragable = value;
				if (!_isDragable)
				{
					isDragging = false;
				}//if
			}//set
		}//isDragable
		
		bool _isDragging = false;
		bool isDragging
		{
			get
			{
				return _isDragging;
			}//get
			// Ending a drag moves the button back to orignPos and releases it as the UI manager's
			// target.
			set
			{
				_isDragging = value;
				if (!_isDragging)
				{
					button.gameObject.transform.position = orignPos;
					UIManager.instance.Detarget(button.Control);
				}//if
			}//set
		}//isDragging
		
		void DragnDropFunction( ref POINTER_INFO ptr )
		{			
		}//DragnDropFunction
	}//Slot
}//IgInfoArc
