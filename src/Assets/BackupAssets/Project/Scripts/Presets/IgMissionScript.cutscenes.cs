/*
 * Plays cutscene coroutines one at a time and only during combat. The first starts a routine
 * tracked for this script inside a Cutscene scope; later ones queue and run after it in order.
 * StopCutScenes drops the queued ones.
 */
using System.Collections;
using UnityEngine;

public partial class IgMissionScript {
	[DoNotSerialize]
	private bool spawnInProcess;

	public bool isProcessingSpawn {
		get {
			return spawnInProcess;
		}
	}

	public void StartCutScene(IEnumerator scene) {
		if(!canPlayCutScenes) {
			return;
		}
		if(runningCutScene != null) {
			cutScenesQueue.Enqueue(scene);
		}else {
			runningCutScene = RadicalRoutine.Create(PlayCutScene(scene));
			runningCutScene.trackedObject = this;
			runningCutScene.paused = pause;
			runningCutScene.Run();
		}
	}

	public void StopCutScenes() {
		cutScenesQueue.Clear();
	}

	private IEnumerator PlayCutScene(IEnumerator scene) {
		using(new Cutscene(true)) {
			yield return scene;
			while(cutScenesQueue.Count > 0) {
				yield return cutScenesQueue.Dequeue();
			}
			runningCutScene = null;
		}
	}
}
