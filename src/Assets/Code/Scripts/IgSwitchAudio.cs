/*
 * A switch that toggles the music between the mission's own sound type and this switch's
 * soundType. It runs only when the game, its mission parameters, the mission and the audio manager
 * all exist.
 */
using UnityEngine;

[RequireComponent(typeof(IgCellTrigger))]
[RequireComponent(typeof(StoreInformation))]
[SaveGameSerialize]
public class IgSwitchAudio : IgSwitch
{
	public TypeSound soundType = TypeSound.Boss;

	public override void OnToggle()
	{
		base.OnToggle();
		
		if(IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.missionParams != null && IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null && IgSingletonMonoBehaviourAuto<IgAudioManager>.isInstantiated)
		{
			TypeSound missionSoundType = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.sound_type;
			
			if(IgSingletonMonoBehaviourAuto<IgAudioManager>.i.SoundType == missionSoundType)
			{
				// Music that was muted is turned up to its maximum, so the switched track can be
				// heard.
				if(IgSingletonClassic<IgGameOptions>.instance.musicVolume <= 0)
				{
					IgSingletonClassic<IgGameOptions>.instance.musicVolume = IgSingletonClassic<IgGameOptions>.instance.musicVolumeMax;
					IgSingletonMonoBehaviourAuto<IgAudioManager>.i.setMusicVolume(IgSingletonClassic<IgGameOptions>.instance.musicVolumeMax);
				}
				IgSingletonMonoBehaviourAuto<IgAudioManager>.i.Play(soundType, true);
			}
			else
			{
				IgSingletonMonoBehaviourAuto<IgAudioManager>.i.Play(missionSoundType, true);
			}
		}
	}
}
