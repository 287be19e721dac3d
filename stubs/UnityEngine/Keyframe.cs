// Stand-in for UnityEngine.Keyframe (Unity engine): one key of an AnimationCurve, a time, a value and its tangents.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public Keyframe(float time, float value)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
		}

		public float time
		{
			get { return m_Time; }
			set { m_Time = value; }
		}

		public float value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		// Slope of the curve arriving at the key.
		public float inTangent
		{
			get { return m_InTangent; }
			set { m_InTangent = value; }
		}

		// Slope of the curve leaving the key.
		public float outTangent
		{
			get { return m_OutTangent; }
			set { m_OutTangent = value; }
		}
	}
}
