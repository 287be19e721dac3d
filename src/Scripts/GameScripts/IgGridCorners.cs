#if !NGUI
using UnityEngine;
using System;

[SaveGameSerialize]
public class IgGridCorners : MonoBehaviour {

	//--- public:

    [DoNotSerialize]
	public Vector2[] corners;

	[DoNotSerialize]
	public Color color = Color.red;

	[DoNotSerialize]
	public float radius = 0.4f;

	[DoNotSerialize]
	public float height = 0.7f;

	public int AddCorner( Vector2 corner ) {

		IgUtils.ArrayAppendUnique( ref corners, corner );

		return Array.FindIndex(corners, (Vector2 obj) => Mathf.Approximately( (obj-corner).sqrMagnitude, 0 ));
	}

	public void RemoveCorner( int ind ) {


		IgUtils.ArrayRemoveAt( ref corners, ind );
	}

	public bool CheckDirection( Vector2 beg, Vector2 end ) {
        if (corners == null || corners.Length == 0)
        {
            return false;
        }
        Vector2 dir = end - beg;
        float distance = dir.magnitude;
        dir.Normalize();

        for (int i = 0; i < corners.Length; ++i)
        {
            float proj = Vector2.Dot(corners[i] - beg, dir);

            if (proj >= 0 && proj <= distance && Vector2.SqrMagnitude(corners[i] - beg - proj*dir) <= radius * radius)
            {
                return true;
            }
        }
        return false;
    }
};
#endif
