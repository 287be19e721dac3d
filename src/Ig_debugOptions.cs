/*
 * Runs an in-game debug panel. Button handlers adjust global settings (time scale, quality level,
 * touch thresholds), run memory housekeeping and diagnostics, and toggle secret skills in the game
 * options. Update shows or hides the button group when showDebug and enableDebug change while a
 * combat singleton exists, and refreshes the memory readout while that group is shown. Each
 * settings handler calls UpdateValues afterwards so the labels show the new value. Start hooks the
 * secret buttons and the units-list back control, and OnDestroy removes the GUI callback that
 * OnDebGUI may have registered.
 */
using UnityEngine;
using System;

public class Ig_debugOptions : MonoBehaviour {

	public SpriteText mode;
	
	public SpriteText iCloudTimestamp;

	public bool hideShowACHHA = false;
	/// <summary>
	/// Records whether the button group is currently shown, so Update toggles activation only when
	/// the state changes, not every frame.
	/// </summary>
	bool buttonsActive = false;
	public GameObject[]	buttons;
	public GameObject[]	testerButtons;
	public GameObject   accha;
	public GameObject   kill;
	
	public SpriteText    moveThresholdValue;
	public SpriteText    moveDeltaValue;
	public SpriteText    dblTapPeriodValue;
	public SpriteText    longTapPeriodValue;
	public SpriteText    qualityValue;
	public SpriteText    timescaleValue;
	
	public SpriteText	memory1;
	public SpriteText	memory2;

	public UIScrollList 	scrollUnitsList;
	public UIPanel			scrollUnitsPanel;
	public GameObject		scrollUnitsListItem;
	public IgInvisibleControl scrollUnitsBack;
	
	public SpriteText	energyCounter;
	
	/// <summary>
	/// Cast to bool in Update; while true it keeps accha hidden even when hideShowACHHA is set.
	/// </summary>
	public IgLocker hideElements = new IgLocker();
	
	[System.NonSerialized]
	[HideInInspector]
	public bool showDebug = false;

	/// <summary>
	/// Created once in OnDebGUI, so the same delegate instance is passed to Switch and later to Del
	/// in OnDestroy.
	/// </summary>
	IgOnGUI.OnGUIDelegate uimangui;
	
	public void OnVictory() {
	}
	
	public void OnDefeat() {		
   }
	
	void StopMission(IgGameState state) {
  }

  static int skipTutorialCount = 0;

  /// <summary>
  /// As written this returns false, so Update activates the buttons group and not testerButtons.
  /// </summary>
  public bool testerMode {
    get { return false; }
  }
	
  public void OnFPS() {
    IgSingletonMonoBehaviourAuto<IgDeviceDebugInfo>.instance.Switch();
  }

  public void OnMemoryInfo() {
    IgSingletonMonoBehaviourAuto<IgDeviceDebugInfo>.i.SwitchMemoryInfo();
  }
	
	public void OnMode() {
  }
	
	public void OnSave() {
  }
	
	public void OnLoad() {
  }
  
  public void OnSpecialReward() {
   }
	
  public void OnUseEnergy() {
  }

  public void OnUpEnergy() {
  }

  public void OnAddMoney() {
  }
  	  
  public void OnAddMoneyBig() {
  }

  public void OnAddGems() {
  }

  public void OnOpenMissions() {
  }
	
  public void OnResetProfile() {
  }
	
	public void OnAddLoot() {
  }
	
	public void OnAchievement() {
  }
  
	public void OnChallenge() {
  }
  
  public void OnHideShowAccha() {
  }

  public void OnRestart() {
   }
	
	void Update() {
	
		if (IgSingletonMonoBehaviour<IgCombat>.isInstantiated) {
			// Activation needs both flags set; values are refreshed at that moment so labels are
			// current when they appear.
			if (showDebug && enableDebug && !buttonsActive) {
				buttonsActive = true;
				foreach (GameObject g in testerMode ? testerButtons : buttons) {
					Util.SetActiveRecursivelySafe(g, true);
				}
				UpdateValues();
			}
	  		
			if ((!showDebug || !enableDebug) && buttonsActive) {
				buttonsActive = false;
				foreach (GameObject g in buttons) {
					Util.SetActiveRecursivelySafe(g, false);
				}
			}
			
			// The mode label is visible only while combat runs in demo mode.
			Util.SetActiveSafe(mode.gameObject, IgSingletonMonoBehaviour<IgCombat>.instance.demoMode);
      }
      
      if (buttonsActive) {
			// Both figures are bytes divided by 1024 twice, giving megabytes; for example 52428800
			// bytes shows as 50.000. GetTotalMemory(false) reads the managed size without forcing
			// a collection.
			memory1.Text = string.Format("Mem {0:F3}({1:F3})", System.GC.GetTotalMemory(false) / 1024.0f / 1024.0f, (float)IgUtils.GetMonoHeapSize() / 1024.0f / 1024.0f);
		}
		
		bool have = hideShowACHHA && !(bool)hideElements;
		// Comparing with the current active state avoids a recursive activation call on every
		// frame.
		if (have != Util.IsActiveSafe(accha)) {
			Util.SetActiveRecursivelySafe(accha, have);
		}
	}
	
	public void OnTimescaleDn() {
		// Steps of 0.1 are clamped to 0..2; from 0.05 a step down gives -0.05, which clamps to 0
		// and stops scaled game time.
		Time.timeScale = Mathf.Clamp(Time.timeScale - 0.1f, 0.0f, 2.0f);
		UpdateValues();
	}
	
	public void OnTimescaleUp() {
		Time.timeScale = Mathf.Clamp(Time.timeScale + 0.1f, 0.0f, 2.0f);
		UpdateValues();
	}
	
	public void OnMoveThresholdDn() {
		// Input tuning values have no bounds here and can go negative after repeated presses.
		IgInput.moveThreshold -= 0.1f;
		UpdateValues();
	}
	
	public void OnMoveThresholdUp() {
		IgInput.moveThreshold += 0.1f;
		UpdateValues();
	}

	public void OnMoveDeltaDn() {
		IgInput.moveDelta -= 0.1f;
		UpdateValues();
	}
	
	public void OnMoveDeltaUp() {
		IgInput.moveDelta += 0.1f;
		UpdateValues();
	}
	
	public void OnDblTapPeriodDn() {
		IgInput.doubleTapPeriod -= 0.01f;
		UpdateValues();
	}
	
	public void OnDblTapPeriodUp() {
		IgInput.doubleTapPeriod += 0.01f;
		UpdateValues();
	}
	
	public void OnLongTapPeriodDn() {
		IgInput.longTapPeriod -= 0.01f;
		UpdateValues();
	}
	
	public void OnLongTapPeriodUp() {
		IgInput.longTapPeriod += 0.01f;
		UpdateValues();
	}
	
	public void OnQualityDn() {
		// Passing true applies expensive changes such as anti-aliasing immediately.
		QualitySettings.DecreaseLevel(true);
		UpdateValues();
	}
	
	public void OnQualityUp() {
		QualitySettings.IncreaseLevel(true);
		UpdateValues();
	}
	
	public void OnGC() {
		System.GC.Collect();
	}
	
	public void OnUnloadUnused() {
   	Resources.UnloadUnusedAssets();
	}
	
	public void OnLogObjects() {
    MemoryLeaksSearch.IgMemoryLeaksSearch.LogAllObjects();
	}
	
	public void OnLogAll() {
    MemoryLeaksSearch.IgMemoryLeaksSearch.LogAllTypes();
  }

  public void OnSkipTutorial() {
  }

	/// <summary>
	/// Pairs a texture with its computed byte size so the list can be sorted by size.
	/// </summary>
	class TextureDetails {
		public Texture texture;
		public int size;
	}
	
	static string SizeToString(int sz) {
		// Converts bytes to kilobytes with a thousands separator and up to two decimals: 1536
		// gives "1.5Kb" and 1536000 gives "1,500Kb".
		return ((float)sz / 1024).ToString("#,##0.##") + "Kb";
	}

 	public void OnTexturesList() {
    // FindObjectsOfTypeAll also returns loaded assets that are not in the scene, not just textures
    // in use.
    UnityEngine.Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
		TextureDetails[] texrecs = new TextureDetails[textures.Length];
		for (int i = 0; i < textures.Length; ++i) {
			TextureDetails tr = new TextureDetails();
			tr.texture = (Texture)textures[i];
			tr.size = IgUtils.CalculateTextureSizeBytes(tr.texture);
			texrecs[i] = tr;
		}
		
		// Subtracting x from y sorts the largest textures first.
		Array.Sort<TextureDetails>(texrecs, delegate (TextureDetails x, TextureDetails y) {
			return (y.size - x.size);
		});

		string txt = "Textures list:\n";

		int j = 0;
		
		int szuser = 0;
		int szbuiltin = 0;
		int cuser = 0;
		int cbuiltin = 0;
		
		foreach (TextureDetails tr in texrecs) {
			// Unnamed textures are counted as built-in and named ones as user textures, each with
			// a running count and byte total.
			if (!string.IsNullOrEmpty(tr.texture.name)) {
				++cuser;
				szuser += tr.size;
			} else {
				++cbuiltin;
				szbuiltin += tr.size;
			}
			txt += SizeToString(tr.size) + " [" + tr.texture.name + "]\n";
			++j;
			// The text is cleared every 500 entries, so the string never holds more than 500
			// lines.
			if (j == 500) {
				txt = string.Empty;
				j = 0;
			}
		}
	}

 	public void OnSoundsList() {
    UnityEngine.Object[] sounds = Resources.FindObjectsOfTypeAll(typeof(AudioClip));

		string txt = "Sounds list:\n";
		for(int i = 0; i < sounds.Length; ++i) {
			AudioClip s = (AudioClip)sounds[i];
			txt += "[" + s.name + "]\n";
		}
  }
  
	public void OnOpenItems() {
  }
  
	public void OnResAchs() {
  }

	public void OnKillAlly() {
 	}
	
	public void OnKillEnemy() {
  }

	public void OnKillEnemyAll() {
	}

	public void OnWinshot() {
    if (IgSingletonMonoBehaviour<IgGame>.isInstantiated &&
		IgSingletonMonoBehaviour<IgCombat>.isInstantiated) {
		if (IgUnit.units != null) {		
			IgUnit[] units = IgUnit.units;
			// The list starts empty and grows by one for each non-null unit whose original team is
			// the player team.
			IgUnit[] cats = new IgUnit[0];
			foreach (IgUnit a in units) {
				if (a != null && a.originalTeam != null && a.originalTeam.isPlayerTeam) {
					IgUtils.ArrayAppend<IgUnit>(ref cats, a);
				}
			}
			IgSingletonMonoBehaviour<IgWinshotMaker>.i.MakeShot(cats, IgSingletonMonoBehaviour<IgGame>.i.missionParams);
		}
    }
	}

	public void UpdateValues() {
		if (moveThresholdValue != null) {
			moveThresholdValue.Text = IgInput.moveThreshold.ToString("{0.#}");
		}
		
		if (moveDeltaValue != null) {
			moveDeltaValue.Text = IgInput.moveDelta.ToString("{0.#}");
		}
		
		if (dblTapPeriodValue != null) {
			dblTapPeriodValue.Text = IgInput.doubleTapPeriod.ToString("{0.##}");
		}

		if (longTapPeriodValue != null) {
			longTapPeriodValue.Text = IgInput.longTapPeriod.ToString("{0.##}");
		}

		if (qualityValue != null) {
			// The label shows the quality name at the current level's index.
			qualityValue.Text = QualitySettings.names[QualitySettings.GetQualityLevel()];
		}
		
		if (timescaleValue != null) {
			timescaleValue.Text = Time.timeScale.ToString("{0.#}");
		}
	}

  public bool enableDebug { get; set; }

	void Start () {
    // The panel stays hidden from the start until enableDebug is set elsewhere.
    enableDebug = false;
		scrollUnitsBack.AddInputDelegate(OnInputUnitsListBack);
		if (secrets != null && secrets.Length > 0) {
			for (int k = 0; k < secrets.Length; ++k) {
				// Each closure needs its own copy of the index, because a lambda capturing k would
				// see the loop variable's final value.
				int i = k;
				secrets[i].AddInputDelegate((ref POINTER_INFO ptr) => {
					// Only taps toggle a secret; other pointer events are ignored.
					if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
					OnSecret(i);
				});
				// Two toggles leave skill membership as it was but set the label colour to match.
				// If the skill is present, the first call removes it and turns the label black,
				// and the second adds it back and turns it red.
				OnSecret(i);
				OnSecret(i);
			}
		}
    OnFPS();
    OnFPS();
	}
	
	public void AddItems() {
  }
	
	public UIButton[] secrets;
	/// <summary>
	/// Does nothing while the options singleton or its secretSkills array is missing. Index 0 maps
	/// to "p_secret_1". The skill is added if absent (label red) or removed if present (label
	/// black).
	/// </summary>
	void OnSecret(int i) {
		if (!IgSingletonClassic<IgGameOptions>.isInstantiated ||
			IgSingletonClassic<IgGameOptions>.instance.secretSkills == null) return;
		string secretSkill = "p_secret_" + (i + 1);
		if (IgUtils.ArrayContains(IgSingletonClassic<IgGameOptions>.instance.secretSkills, secretSkill)) {
			IgUtils.ArrayRemove(ref IgSingletonClassic<IgGameOptions>.instance.secretSkills, secretSkill);
			secrets[i].spriteText.SetColor(Color.black);
		} else {
			IgUtils.ArrayAppend(ref IgSingletonClassic<IgGameOptions>.instance.secretSkills, secretSkill);
			secrets[i].spriteText.SetColor(Color.red);
		}
	}
	
	public bool UIManagerDrawDebugInfo = false;
	public void OnDebGUI() {
		if (UIManager.IsInstantiated) {
      if (uimangui == null) {
        uimangui = UIManager.instance.DrawGUI;
      }
			// The draw flag is passed by ref, so Switch can update it together with the delegate
			// registration.
			IgSingletonMonoBehaviourAuto<IgOnGUI>.i.Switch(ref UIManagerDrawDebugInfo, uimangui);
		}
	}
	
	public void OnDestroy() {
		// Unregisters only when the GUI singleton still exists and the delegate was created, then
		// clears the cache.
		if (IgSingletonMonoBehaviourAuto<IgOnGUI>.isInstantiated && uimangui != null) {
			IgSingletonMonoBehaviourAuto<IgOnGUI>.i.Del(uimangui);
			uimangui = null;
		}
	}
	
	public void OnRemoteMode() {
	}
	
	void OnSpawnUnit() {
	}
	
	bool CheckCreateUnitCell() {
		return true;
	}
	
	void OnInputSelectUnit(IgGUIInputHelper button, string name) {
	}
	
	void HideUnitsList() {
	}
	
	void OnGUILog() {
	}
	
	void OnTraceMonitor() {
	}
	
	void DestroyUnitsList() {
  	}
  	
	void OnInputUnitsListBack(ref POINTER_INFO info) {
  }
  
	void OnSelectChallenges() {
  }
  
  void EraseProfileCompletely() {
  }
  
  void OnSkipChallengeTimer() {
  }

	void OnShowAdvertising() {
  }
}
