using UnityEngine;

public static class IgUIUtils
{
	// Запускает спрайты EZ GUI объекта с камерой, которая их рисует
	public static void StartSprites(GameObject obj, Camera camera)
	{
		if(obj == null) return;
		IgGUIManager.SetRenderCamera(obj, camera);
	}
}
