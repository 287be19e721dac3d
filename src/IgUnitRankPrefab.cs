using UnityEngine;

	/// <summary>
	/// звездочка и полоска рангов юнитов
	/// </summary>
	public class IgUnitRankPrefab : MonoBehaviour
	{
		/// <summary>
		/// гасить звезду
		/// </summary>
		public bool showStar = true;
		/// <summary>
		/// гасить если ранг не изврестен
		/// </summary>
		public bool emptyRegim;
		/// <summary>
		/// звезда
		/// </summary>
		public PackedSprite star;
		/// <summary>
		/// ранги юнита
		/// </summary>
		public PackedSprite[] sprites;
		/// <summary>
		/// включен/выключен
		/// </summary>
		public bool IsShow { get { return _show; } }
		/// <summary>
		/// включен/выключен
		/// </summary>
		bool _show;

		/// <summary>
		/// Какой сейчас ранг отображается
		/// </summary>
		int _rank = -1;

		/// <summary>
		/// Был ли старт
		/// </summary>
		bool wasStarted;
		
		void Start()
		{
			if (wasStarted)
				return;
			wasStarted = true;
			// _show is set to true first so that Hide does not return early and really blanks the
			// star and the sprites.
			_show = true;
			Hide();
		}

		public void SetRank(IgUnit unit)
		{
			if (unit == null || unit.parms == null)
				return;
			// Only purchased allied units show a rank. Level is zero-based, so level 2 lights
			// three sprites.
			if (IgDatabase.IsUnitAlly(unit.statId) && IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId)) // только для юнитов игрока
				SetRank(unit.parms.level + 1);
			else
				Hide();
		}

		/// <summary>
		/// Отображать указанный ранг
		/// </summary>
		void SetRank(int rank)
		{
			// A rank equal to sprites.Length is allowed and lights every sprite.
			if (rank < 0 || rank > sprites.Length)
				return;
			if (!wasStarted)
				Start();
			if (_rank == rank && _show)
				return;
			_rank = rank;
			// The star animation plays only when moving from hidden to shown.
			if (!_show && showStar)
				star.PlayAnim("on");
			_show = true;
			for (int i = sprites.Length, j = 0; j < i; j++)
			{
				if (sprites[j] == null)
					continue;
				// Sprites below the rank play "on". The rest play "empty" in emptyRegim and "off"
				// otherwise.
				sprites[j].PlayAnim(j >= _rank ? (emptyRegim ? "empty" : "off") : "on");
			}
		}

		/// <summary>
		/// Скрыть
		/// </summary>
		public void Hide()
		{
			if (!_show)
				return;
			_show = false;
			star.PlayAnim("empty");
			for (int i = sprites.Length, j = 0; j < i; j++)
			{
				if (sprites[j] == null)
					continue;
				sprites[j].PlayAnim("empty");
			}
		}

	}
