/*
 * Runs a surprise chest. At start it gathers the coupon shop items the player may still use. If
 * any remain, it brings in a panel with the chest at a weighted-random spot and moves it every few
 * seconds. Clicking the chest draws one coupon, weighted by how many the player owns, and grants
 * it once the panel is out. It then shows the localized name and closes after a delay. timeNow
 * drives the move timer, and a negative value halts it.
 */
using UnityEngine;
using System.Collections.Generic;

public class IgCupon : MonoBehaviour
{

	public UIPanel panelSurprise;
	public Animation chestAnimation;
	public GameObject chestGameObject;

	public IgGUIInputHelper buttonClose;
	public UIPanel panelResult;
	public GameObject parent;
	public GameObject prefab;
	private IgCuponIcon cuponIcon;

	public SpriteText text;

	private bool wasStarted = false;
	private bool show = false;

	/// <summary>
	/// Rectangles the chest may appear in, spanning begin to end; weight sets how often each is
	/// picked.
	/// </summary>
	public Zone[] zone;
	[System.Serializable]
	public class Zone
	{
		public GameObject begin;
		public GameObject end;
		public int weight = 1;
	}

	/// <summary>
	/// Update counts only while this is above -1. Setting it to -timeChangePos (-5) halts moves
	/// until onBringIn resets it to 0.
	/// </summary>
	private float timeNow = 0;
	private const int timeChangePos = 5;
	private const float minChance = 2;
	private const float timeAutoCloseResult = 10;

	private List<Cupon> cupon;
	public class Cupon
	{
		public IgDatabase.ShopItem item;
		/// <summary>
		/// Owned count, read once when the entry is built.
		/// </summary>
		public int  kolvo;
		public float chance;
		public Cupon(IgDatabase.ShopItem setItem)
		{
			item = setItem;
			kolvo = IgPlayerProfile.i.GetShopItemCount(item.id);
			chance = 0;
		}
	}

	private const bool SHOW_CUPON = false;

	void Start()
	{
		if (wasStarted)
			return;

		ImmediateHide();

		UIManager.instance.onMissUIHit += Click;
		if (buttonClose != null)
		{
			buttonClose.Clicked = StandartHide;
		}

		if (SHOW_CUPON)
		{
			GameObject cuponObject = Radical.AddChild(parent, prefab.transform);
			IgCuponIcon[] icons = cuponObject.GetComponentsInChildren<IgCuponIcon>(true);
			if (icons != null && icons.Length == 1)
			{
				cuponIcon = icons[0];
			}
		}

		if (SHOW_CUPON)
		{
			show = true;
		}
		if (show)
		{
			show = GetCupon();
		}
		wasStarted = true;

		StandartShow();
	}

	public bool isShow()
	{
		if (!wasStarted)
			Start();
		return show;
	}

	public void StandartShow()
	{
		if (!wasStarted)
			Start();
		if (!show)
			return;
		if (show)
			show = GetCupon();
		if (!show)
			return;
		chestGameObject.transform.localPosition = GetPosition();
		panelSurprise.onBringIn += delegate {
			timeNow = 0;
		};
		panelSurprise.BringIn();
		chestAnimation.animation.Play("IgCupon_Chest_BringIn");
	}

	private void ImmediateHide()
	{
		panelSurprise.DismissImmediate();
		panelResult.DismissImmediate();
		timeNow = -timeChangePos;
	}

	public void StandartHide()
	{
		panelResult.Dismiss();
		panelSurprise.Dismiss();
		if (cuponIcon != null)
		{
			cuponIcon.StandartHide();
		}
	}

	void Update()
	{
		if (show && timeNow > -1)
		{
			timeNow += IgUtils.RealTimeStep();

			if (timeNow > timeChangePos)
			{
				timeNow = 0;

				panelSurprise.onDismissed += delegate {
					chestGameObject.transform.localPosition = GetPosition();
					panelSurprise.BringIn();
				};
					
				panelSurprise.Dismiss();
			}
		}
	}

	private bool GetCupon()
	{
		cupon = IgDatabase.i.GetCupon();
		if (cupon == null || cupon.Count == 0)
		{
			return false;
		}
		IgPlayerProfile.UnitInfo[] unit = IgPlayerProfile.i.units;
		// Walks backward so a removal doesn't shift entries still to be checked. An entry is
		// dropped when its character is in units but not bought.
		for (int i = cupon.Count - 1; i >= 0; i--)
		{
			bool isRemove = false;
			if (!isRemove && unit != null)
			{
				for (int j = 0; j < unit.Length; j++)
				{
					if (unit[j].id == cupon[i].item.character && !unit[j].isbuy)
					{
						cupon.Remove(cupon[i]);
						isRemove = true;
						break;
					}
				}
			}
			
			if (!isRemove && !isUseful(cupon[i]))
			{
				cupon.Remove(cupon[i]);
				isRemove = true;
				break;
			}
		}
		if (cupon == null || cupon.Count == 0)
			return false;
		return true;
	}

	private Vector3 GetPosition()
	{
		if (zone == null || zone.Length == 0)
		{
			return Vector3.zero;
		}
		int count = 0;
		for (int i = 0; i < zone.Length; i++)
		{
			count += zone[i].weight;
		}
		// Picks a zone by weight. With weights 1 and 3 the total is 4; a roll of 2 leaves 1 after
		// zone 0 and -2 after zone 1, so zone 1 is chosen. The +1 makes int Range include the end
		// corner.
		int rnd = UnityEngine.Random.Range(0, count);
		int j = 0;
		int selected = 0;
		for (j = 0; j < zone.Length; j++)
		{
			rnd -= zone[j].weight;
			selected = j;
			if (rnd < 0)
			{
				break;
			}
		}

		Vector3 start = zone[selected].begin.transform.localPosition;
		return new Vector3(
			UnityEngine.Random.Range((int)start.x, (int)zone[selected].end.transform.localPosition.x + 1),
			UnityEngine.Random.Range((int)zone[selected].begin.transform.localPosition.y, (int)zone[selected].end.transform.localPosition.y + 1),
			0
		);
	}

	/// <summary>
	/// Each chance starts at (owned + 1) × 100 / size, and needFill sums the share owned items take
	/// above an even split. If unowned entries can give that up and keep minChance, they share it:
	/// with 4 entries owning 0, 0, 0, 1, needFill is 25, each unowned gets 25 − 25/3 ≈ 16.7 and the
	/// owned one 50. A roll in 0–100 walks the running sum, and the last entry takes any remainder.
	/// </summary>
	private Cupon GetRand()
	{
		int count = 0;
		int size = cupon.Count;
		float needFill = 0;
		for (int i = 0; i < size; i++)
		{
			if (cupon[i].kolvo > 0)
			{
				needFill += (GetCoefficient(cupon[i].kolvo) - 1) * 100f / size;
				count++;
			}
			cupon[i].chance = GetCoefficient(cupon[i].kolvo) * 100f / size;
		}
		if (count > 0)
		{
			if (100f / size - needFill / (size - count) >= minChance)
			{
				for (int i = 0; i < size; i++)
				{
					if (cupon[i].kolvo == 0)
					{
						cupon[i].chance = 100f / size - needFill / (size - count);
					}
				}
			} else
			{
				for (int i = 0; i < size; i++)
				{
					if (cupon[i].kolvo == 0)
					{
						cupon[i].chance = needFill;
					} else
					{
						cupon[i].chance -= (needFill - (size - count) * (100f / size - minChance)) / count;
					}
				}
			}
		}


		float rnd = UnityEngine.Random.Range(0f, 100f);
		for (int i = 0; i < size; i++)
		{
			rnd -= cupon[i].chance;
			if (rnd <= 0)
			{
				return cupon[i];
			}
		}
		return cupon[size - 1];
	}

	private void Click(POINTER_INFO ptr)
	{
		if (!show)
		{
			return;
		}
		RaycastHit hit;
		// Only a ray hitting the chest's own collider counts, and only while the chest is shown.
		if (chestGameObject.collider.Raycast(ptr.ray, out hit, Mathf.Infinity))
		{
			Click();
		}
	}

	private void Click()
	{
		// Halts the move timer and marks the chest gone so later clicks are ignored; the reward is
		// granted only when the panel finishes dismissing.
		timeNow = -timeChangePos;
		show = false;

		Cupon itemSelect = GetRand();

		panelSurprise.onDismissed += delegate {
			IgPlayerProfile.i.AddShopItem(itemSelect.item.id);
			panelResult.BringIn();
			if (cuponIcon != null)
			{
				cuponIcon.StandartShow(itemSelect.item);
			}
			text.Text = IgLocalization.i.GetString(new IgLocalizationTag(itemSelect.item.id));
		};
		panelSurprise.Dismiss();
		
		chestAnimation.animation.Play("IgCupon_Chest_Open");
		
		// StandartHide is called by name, so renaming it stops the automatic close after
		// timeAutoCloseResult seconds.
		Invoke("StandartHide", timeAutoCloseResult);
	}

	private bool isUseful(Cupon item)
	{
		// An entry stays useful while the player owns fewer than 4.
		return item.kolvo < 4;
	}

	private int GetCoefficient(int kolvo)
	{
		return kolvo + 1;
	}
}
