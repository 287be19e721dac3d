// Stand-in for UnityEngine.AnimationCurve (Unity engine): a real curve of keyframes, evaluated as cubic Hermite splines.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationCurve
	{
		// Always sorted by time, no two keys at the same time.
		readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		// A copy of the keys; setting replaces them all (sorted by time).
		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys.Clear();
				if (value == null)
				{
					return;
				}
				// A stable sort: keys at equal times keep their order.
				Keyframe[] sorted = new Keyframe[value.Length];
				Array.Copy(value, sorted, value.Length);
				int[] order = new int[sorted.Length];
				for (int i = 0; i < order.Length; i++)
				{
					order[i] = i;
				}
				Array.Sort(order, (p, q) =>
				{
					int c = sorted[p].time.CompareTo(sorted[q].time);
					return c != 0 ? c : p.CompareTo(q);
				});
				foreach (int i in order)
				{
					m_Keys.Add(sorted[i]);
				}
			}
		}

		public int length
		{
			get { return m_Keys.Count; }
		}

		public Keyframe this[int index]
		{
			get { return m_Keys[index]; }
		}

		// A curve going from valueStart to valueEnd with flat ends.
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		// The curve's value at time; before the first key and after the last one it holds their values.
		public float Evaluate(float time)
		{
			int count = m_Keys.Count;
			if (count == 0)
			{
				return 0f;
			}
			Keyframe first = m_Keys[0];
			Keyframe last = m_Keys[count - 1];
			if (count == 1 || time <= first.time)
			{
				return first.value;
			}
			if (time >= last.time)
			{
				return last.value;
			}
			int next = 1;
			while (m_Keys[next].time < time)
			{
				next++;
			}
			return Hermite(m_Keys[next - 1], m_Keys[next], time);
		}

		static float Hermite(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k0.value;
			}
			// An infinite tangent makes a step: the value holds until the next key.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * m0 + h01 * k1.value + h11 * m1;
		}

		// Index at which a key at time goes, or -1 when a key already sits at that time.
		int InsertIndex(float time)
		{
			int index = 0;
			while (index < m_Keys.Count && m_Keys[index].time < time)
			{
				index++;
			}
			if (index < m_Keys.Count && m_Keys[index].time == time)
			{
				return -1;
			}
			return index;
		}

		// Adds the key with its own tangents; returns its index, or -1 when a key is already at that time.
		public int AddKey(Keyframe key)
		{
			int index = InsertIndex(key.time);
			if (index >= 0)
			{
				m_Keys.Insert(index, key);
			}
			return index;
		}

		// Adds a key with smooth tangents; returns its index, or -1 when a key is already at that time.
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));
			if (index >= 0)
			{
				SmoothTangents(index, 0f);
			}
			return index;
		}

		// Replaces the key at index and returns its new index. When another key already sits at
		// key.time, the new key keeps the old key's time.
		public int MoveKey(int index, Keyframe key)
		{
			if (index < 0 || index >= m_Keys.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			Keyframe old = m_Keys[index];
			m_Keys.RemoveAt(index);
			int newIndex = InsertIndex(key.time);
			if (newIndex < 0)
			{
				key.time = old.time;
				newIndex = InsertIndex(key.time);
			}
			m_Keys.Insert(newIndex, key);
			return newIndex;
		}

		static float Slope(Keyframe a, Keyframe b)
		{
			float dx = b.time - a.time;
			return dx != 0f ? (b.value - a.value) / dx : 0f;
		}

		// Sets both tangents of the key at index to one slope: the slope to its neighbour at the ends,
		// otherwise a blend of the slopes from the previous and to the next key. A weight of 0 takes
		// their average; towards 1 the previous slope counts more, towards -1 the next one.
		public void SmoothTangents(int index, float weight)
		{
			int count = m_Keys.Count;
			if (index < 0 || index >= count || count < 2)
			{
				return;
			}
			Keyframe key = m_Keys[index];
			float slope;
			if (index == 0)
			{
				slope = Slope(key, m_Keys[1]);
			}
			else if (index == count - 1)
			{
				slope = Slope(m_Keys[index - 1], key);
			}
			else
			{
				float before = Slope(m_Keys[index - 1], key);
				float after = Slope(key, m_Keys[index + 1]);
				slope = (1f + weight) * 0.5f * before + (1f - weight) * 0.5f * after;
			}
			key.inTangent = slope;
			key.outTangent = slope;
			m_Keys[index] = key;
		}
	}
}
