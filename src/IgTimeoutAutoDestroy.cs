/*
 * Destroys its object time seconds after activation, using the unit to run the coroutine, so a
 * null unit leaves the object alive.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("IG/Timeout auto destroy")]
public class IgTimeoutAutoDestroy : IgSkillFx
{
	IgUnit _unit;

	public float time = 1f;

	public override void OnActivate(IgUnit unit)
	{
		_unit = unit;
        if (_unit == null) {
            return;
        }
		_unit.StartCoroutine(AutoDestroy());
	}

    private IEnumerator AutoDestroy() {
	    yield return new WaitForSeconds(time);
        if (gameObject != null) {
            Destroy(gameObject);
        }
    }
}
