/*
 * Builds a per-cell shadow grid from a list of shadow zones and samples it at world positions,
 * blending the four nearest cells. Zones are the only serialized state. Any zone change rebuilds
 * the whole grid, and any change to the grid or to the global shadowFactor marks every registered
 * Probe stale. A Probe adds itself to its map when it is constructed and caches its last sample,
 * so it recomputes only after moving or being marked stale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SaveGameSerialize]
public class IgShadowMap
{
	[DoNotSerialize]
	private Dictionary<int, float> shadowGrid = new Dictionary<int, float>();

	[DoNotSerialize]
	private HashSet<Probe> probes = new HashSet<Probe>();

	[SaveGameSerialize]
	public class ShadowZone
	{
		[Serialize]
		public int[] cells;

		[Serialize]
		public float shadow;
	}

	[Serialize]
	private List<ShadowZone> shadowZones = new List<ShadowZone>();

	[DoNotSerialize]
	private float shadowFactorValue = 1f;

	[DoNotSerialize]
	public float shadowFactor
	{
		get
		{
			return shadowFactorValue;
		}
		set
		{
			// The value is clamped to 0..1, and probes are notified only when the clamped value
			// actually changes.
			float num = Mathf.Clamp(value, 0f, 1f);
			if (!(num == shadowFactorValue))
			{
				shadowFactorValue = num;
				UpdateProbes();
			}
		}
	}

	public object AddZone(IgCoord[] cells, float shadow)
	{
		// Empty cell lists and non-positive shadows are rejected with a null handle; RemoveZone
		// ignores a null handle.
		if (cells == null || cells.Length == 0 || shadow <= 0f)
		{
			return null;
		}
		ShadowZone shadowZone = new ShadowZone
		{
			cells = cells.Select((IgCoord i) => i.id).ToArray(),
			shadow = shadow
		};
		shadowZones.Add(shadowZone);
		UpdateGrid();
		return shadowZone;
	}

	public void RemoveZone(object zone)
	{
		ShadowZone shadowZone = zone as ShadowZone;
		if (shadowZone != null)
		{
			shadowZones.Remove(shadowZone);
			UpdateGrid();
		}
	}

	public void UpdateGrid()
	{
		shadowGrid.Clear();
		foreach (ShadowZone shadowZone in shadowZones)
		{
			int[] array = shadowZone.cells;
			// Overlapping zones add up per cell, so 0.4 and 0.8 store 1.2; the private
			// GetShadowFactor caps reads at 1.
			foreach (int key in array)
			{
				float value;
				if (!shadowGrid.TryGetValue(key, out value))
				{
					shadowGrid[key] = shadowZone.shadow;
				}
				else
				{
					shadowGrid[key] = value + shadowZone.shadow;
				}
			}
		}
		UpdateProbes();
	}

	public void UpdateProbes()
	{
		foreach (Probe probe in probes)
		{
			probe.Changed();
		}
	}

	private float GetShadowFactor(int id)
	{
		float value;
		if (!shadowGrid.TryGetValue(id, out value))
		{
			return 0f;
		}
		return Mathf.Min(value, 1f);
	}

	public float GetShadowFactor(Vector3 position)
	{
		if (!IgSingletonMonoBehaviour<IgGrid>.isInstantiated)
		{
			return 0f;
		}
		IgGrid i = IgSingletonMonoBehaviour<IgGrid>.i;
		// Each axis becomes a cell index plus an offset from that cell's centre; with cellSize 2
		// and z 2.4 this gives 1.2, so index 1 and offset -0.3.
		float num = position.z / i.cellSize;
		float num2 = position.x / i.cellSize;
		int num3 = Mathf.FloorToInt(num);
		int num4 = Mathf.FloorToInt(num2);
		num -= (float)num3 + 0.5f;
		num2 -= (float)num4 + 0.5f;
		if (Mathf.Abs(num) < 0.01f && Mathf.Abs(num2) < 0.01f)
		{
			return GetShadowFactor(IgCoord.Pack(num3, num4)) * shadowFactor;
		}
		// A negative offset steps back one cell so interpolation runs upward: index 0 with weight
		// 0.7 towards index 1.
		if (num < 0f)
		{
			num3--;
			num = 1f + num;
		}
		if (num2 < 0f)
		{
			num4--;
			num2 = 1f + num2;
		}
		float factor = GetShadowFactor(IgCoord.Pack(num3, num4));
		float factor2 = GetShadowFactor(IgCoord.Pack(num3 + 1, num4));
		float factor3 = GetShadowFactor(IgCoord.Pack(num3, num4 + 1));
		float factor4 = GetShadowFactor(IgCoord.Pack(num3 + 1, num4 + 1));
		// Interpolation runs along z first, then along x.
		float a = Mathf.Lerp(factor, factor2, num);
		float a2 = Mathf.Lerp(factor3, factor4, num);
		return Mathf.Lerp(a, a2, num2) * shadowFactor;
	}

	public class Probe
	{
		/// <summary>
		/// A negative value marks the cache stale and forces the next get to resample.
		/// </summary>
		private float lastProbe = -1f;

		private Vector3 lastPosition;

		private IgShadowMap map;

		public Probe(IgShadowMap map)
		{
			this.map = map;
			lastPosition = Vector3.zero;
			map.probes.Add(this);
		}

		public void Free()
		{
			if (map != null)
			{
				if (map.probes.Contains(this))
				{
					map.probes.Remove(this);
				}
				map = null;
			}
		}

		public void Changed()
		{
			lastProbe = -1f;
		}

		public float get(Vector3 position, out bool changed)
		{
			if (map == null || !IgSingletonClassic<IgGameOptions>.i.enableShadowMap)
			{
				// When the map is freed or shadow maps are disabled, get returns 0 and reports a
				// change only if the previous value was non-zero.
				changed = lastProbe != 0f;
				lastProbe = 0f;
				return lastProbe;
			}
			if (position != lastPosition || lastProbe < 0f)
			{
				lastPosition = position;
				float shadowFactor = map.GetShadowFactor(position);
				changed = lastProbe != shadowFactor;
				lastProbe = shadowFactor;
				return shadowFactor;
			}
			changed = false;
			return lastProbe;
		}
	}
}
