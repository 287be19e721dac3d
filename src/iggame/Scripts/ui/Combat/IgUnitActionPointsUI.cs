using UnityEngine;

// A number flying up from a unit (spent or got action points, health, money...): it follows its point of the
// world on the combat GUI, rises and fades, then goes away
public class IgUnitActionPointsUI : MonoBehaviour
{
	public SpriteText text;
	public float duration = 1.5f;
	public float rise = 60.0f;		// GUI units over the whole flight

	Vector3 worldPoint;
	Color color;
	float localZ;
	float time;
	bool wasSetup;

	public void Setup(Vector3 point, string value, Color _color)
	{
		worldPoint = point;
		color = _color;
		localZ = transform.localPosition.z;
		time = 0f;
		wasSetup = true;
		text.Text = value;
		text.SetColor(color);
		Place();
	}

	void Update()
	{
		if (!wasSetup)
			return;
		time += Time.deltaTime;
		if (time >= duration)
		{
			Destroy(gameObject);
			return;
		}
		Place();
	}

	void Place()
	{
		float t = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated && IgCamera.getCamera != null)
			transform.localPosition = IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(worldPoint, localZ) + Vector3.up * rise * t;
		// fades out over the second half of the flight
		Color c = color;
		c.a = color.a * Mathf.Clamp01(2f * (1f - t));
		text.SetColor(c);
	}
}
