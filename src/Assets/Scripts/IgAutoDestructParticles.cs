using UnityEngine;

// Уничтожает объект частиц, когда запущенный (Activate) эффект отыграл
[AddComponentMenu("IG/FX/Auto Destruct Particles")]
public class IgAutoDestructParticles : MonoBehaviour
{
	bool activated = false;

	public void Activate()
	{
		activated = true;
	}

	void Update()
	{
		if(!activated) return;

		ParticleSystem ps = GetComponent<ParticleSystem>();
		if(ps != null && ps.IsAlive(true)) return;

		Destroy(gameObject);
	}
}
