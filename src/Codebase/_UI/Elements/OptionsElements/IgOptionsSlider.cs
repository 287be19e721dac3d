/*
 * A settings row that turns a slider prefab into a stepped control for one game option, chosen by
 * sliderType. Start builds the slider and knob, reads the option's integer range, hooks the
 * slider's change and input delegates, and subscribes to the options change event. Dragging
 * updates the knob text and icon live and previews volume options at once; releasing or tapping
 * snaps the slider to the chosen step and commits it. OnChangeOptions goes the other way, reading
 * the stored options back into currentValue and the slider.
 */
using UnityEngine;
using System;

[AddComponentMenu( "UI/Options/IgOptionsSlider", 60000 )]
[ExecuteInEditMode]
public class IgOptionsSlider : MonoBehaviour {
	/// <summary>
	/// Icon tags passed to IgIconsManager.GetIcon by getCurrentIcon; the knob icon is looked up by
	/// these strings.
	/// </summary>
	public static string opt_tag_cross		= "OPT_CROSS";
	public static string opt_tag_tick		= "OPT_TICK";
	public static string opt_tag_points		= "OPT_POINTS";
	
	public OPTIONTYPE sliderType;
	/// <summary>
	/// Used only by CUSTOM_ONOFF: the setter receives the step and the save flag. It is called only
	/// when the getter is also set and reports a different value.
	/// </summary>
	public Action<int, bool> CustomSetOptionValue;
	/// <summary>
	/// Read by CUSTOM_ONOFF both to skip redundant writes and to refresh the slider; if it is null,
	/// OnChangeOptions leaves that slider untouched.
	/// </summary>
	public Func<int> CustomGetOptionValue;

	public GameObject slider_prefab;
	public GameObject slider_knob_prefab;
	
	/// <summary>
	/// Optional label that UpdateChangedQualitySign shows or hides for QUALITY sliders.
	/// </summary>
	public SpriteText changeText;
	
	private GameObject slider_place;
	private UISlider slider;
	private SimpleSprite knobicon;
	private SpriteText knobtext;
	private IgSliderClickHelper sliderHelper;
	/// <summary>
	/// Nearest UIListItemContainer on this object or an ancestor, found once by FindContainer; null
	/// when none exists.
	/// </summary>
	private UIListItemContainer container;

	/// <summary>
	/// -1 means no step has been shown yet, so the first OnChangeOptions after Start always differs
	/// and pushes a value to the knob and slider.
	/// </summary>
	private int currentValue = -1;
	/// <summary>
	/// Start is called by Unity and also by the delegates, OnEnable and UpdateValue, whichever
	/// comes first; this flag makes it run once.
	/// </summary>
	private bool wasStarted = false;
	
	/// <summary>
	/// Integer range of the option's steps; the slider's 0..1 value maps linearly onto it. The
	/// defaults of 0 and 1 hold until Start calls getMinMaxValues.
	/// </summary>
	private int minval = 0;
	private int maxval = 1;

	public void Start() {
		if( wasStarted ) {
			return;
		}

		// Set before the early returns below, so a setup that stops for missing prefabs is not
		// attempted again.
		wasStarted = true;

		if( slider_place == null ) {
			slider_place = gameObject;
		}

		if( slider_place == null || slider_prefab == null || slider_knob_prefab == null ) {
			return;
		}
		
		// The prefab is instantiated under this object, and the first UISlider found anywhere
		// inside it, inactive ones included, becomes the control.
		GameObject temp = Radical.AddChild( slider_place, slider_prefab.transform );

		UISlider[] sliders = temp.GetComponentsInChildren<UISlider>( true );
		if( sliders == null || sliders.Length == 0 ) {
			return;
		}

		// scroll wheel handling on the helper is switched off right after its Start.
		sliderHelper = IgGUIManager.GetComponent<IgSliderClickHelper>( slider_place );
		sliderHelper.Start();
		sliderHelper.baseScrollWheel = false;

		slider = sliders[ 0 ];
		slider.Start();
		
		// Small negative z offsets for the slider and the knob child keep them layered in front of
		// their parents.
		slider.gameObject.transform.localPosition = new Vector3( 0, 0, -0.05f );
		
		// The knob prefab is attached under the slider's knob so the icon and text move with it.
		GameObject temp2 = Radical.AddChild( slider.GetKnob().gameObject, slider_knob_prefab.transform );
		temp2.transform.localPosition = new Vector3( 0, 0, -0.15f );

		knobicon = temp2.GetComponentsInChildren<SimpleSprite>( true )[ 0 ];
		knobicon.Start();
		knobicon.UpdateUVs();

		knobtext = temp2.GetComponentsInChildren<SpriteText>( true )[ 0 ];
		knobtext.Start();

		// The range must be known before OnChangeOptions below, which converts currentValue into a
		// slider position.
		int[] minmax = getMinMaxValues();
		minval = minmax[ 0 ];
		maxval = minmax[ 1 ];

		FindContainer();

		slider.AddValueChangedDelegate( SliderChanged );
		slider.AddInputDelegate( SliderInput );

		IgSingletonClassic<IgGameOptions>.instance.OnChangeOptions += OnChangeOptions;

		// The initial sync runs muted, so the slider sound is disabled while it is positioned.
		OnChangeOptions( true );
	}
	
	/// <summary>
	/// Walks from this transform up through its parents and stops at the first UIListItemContainer
	/// or at the root. With no match, container is left null.
	/// </summary>
	private void FindContainer() {
		bool findNext = true;
		Transform current = this.transform;
		while( findNext ) {
			container = current.gameObject.GetComponentIfExist<UIListItemContainer>();
			current = current.parent;
			findNext = current != null && container == null;
		}
	}
	
	/// <summary>
	/// Returns {min, max} of the step range. Volume and speed ranges come from IgGameOptions; the
	/// three-state INFO and QUALITY use 0..2, and other listed types and anything unlisted are
	/// on/off with 0..1.
	/// </summary>
	private int[] getMinMaxValues() {
		switch( sliderType ) {
		case OPTIONTYPE.MUSIC:
			return new int[] { IgSingletonClassic<IgGameOptions>.instance.musicVolumeMin, IgSingletonClassic<IgGameOptions>.instance.musicVolumeMax };
		case OPTIONTYPE.EFFECTS:
			return new int[] { IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMin, IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMax };
		case OPTIONTYPE.GUISOUND:
			return new int[] { IgSingletonClassic<IgGameOptions>.instance.guiSoundVolumeMin, IgSingletonClassic<IgGameOptions>.instance.guiSoundVolumeMax };
		case OPTIONTYPE.SPEED:
			return new int[] { IgSingletonClassic<IgGameOptions>.instance.animationSpeedMin, IgSingletonClassic<IgGameOptions>.instance.animationSpeedMax };
		
		case OPTIONTYPE.APHP:
		case OPTIONTYPE.TEAM_ATTACK:
		case OPTIONTYPE.TEAM_GUN:
		case OPTIONTYPE.TEAM_KICK:
		case OPTIONTYPE.TEAM_WALK:
		case OPTIONTYPE.ENEMIES_GUN:
		case OPTIONTYPE.ENEMIES_VIEW:
		case OPTIONTYPE.ENEMIES_WALK:
		case OPTIONTYPE.CUSTOM_ONOFF:
		case OPTIONTYPE.VIBRATION:
		case OPTIONTYPE.FAST_AI:
		case OPTIONTYPE.ICLOUD:
		case OPTIONTYPE.TUTORIAL_TACTICS:
			return new int[] { 0, 1 };

		case OPTIONTYPE.INFO:
			return new int[] { 0, 2 };

		case OPTIONTYPE.QUALITY:
			return new int[] { 0, 2 };

		case OPTIONTYPE.SHADOWS:
			return new int[] { 0, 1 };
		}

		return new int[] { 0, 1 };
	}
	
	/// <summary>
	/// Knob label: volumes show their number except at 0, where the label is empty and the icon
	/// shows the cross instead; speed always shows its number; every other type has no text.
	/// </summary>
	private string getCurrentString( int val ) {
		switch( sliderType ) {
		case OPTIONTYPE.MUSIC:
		case OPTIONTYPE.EFFECTS:
		case OPTIONTYPE.GUISOUND:
			if( val == 0 ) {
				return string.Empty;
			}
			return val.ToString();
		case OPTIONTYPE.SPEED:
			return val.ToString();
		}

		return string.Empty;
	}

	/// <summary>
	/// Chooses the knob icon tag for a step. For on/off types 0 gives the cross and anything else
	/// the tick. INFO maps 0, 1, 2 to cross, points, tick. QUALITY gives the cross below 1, points
	/// at 1 and the tick above 1. Volumes show the cross only when muted.
	/// </summary>
	private string getCurrentIcon( int val ) {
		switch( sliderType ) {
		case OPTIONTYPE.APHP:
		case OPTIONTYPE.ICLOUD:
		case OPTIONTYPE.VIBRATION:
		case OPTIONTYPE.TEAM_ATTACK:
		case OPTIONTYPE.TEAM_GUN:
		case OPTIONTYPE.TEAM_KICK:
		case OPTIONTYPE.TEAM_WALK:
		case OPTIONTYPE.ENEMIES_VIEW:
		case OPTIONTYPE.ENEMIES_GUN:
		case OPTIONTYPE.ENEMIES_WALK:
		case OPTIONTYPE.UNIT_BARS:
		case OPTIONTYPE.UNIT_CLICK_TYPE:
		case OPTIONTYPE.TUTORIAL_TACTICS:
		case OPTIONTYPE.CUSTOM_ONOFF:
		case OPTIONTYPE.FAST_AI:
			if( val == 0 ) {
				return opt_tag_cross;
			}
			return opt_tag_tick;

		case OPTIONTYPE.MUSIC:
		case OPTIONTYPE.EFFECTS:
		case OPTIONTYPE.GUISOUND:
			if( val == 0 ) {
				return opt_tag_cross;
			}
			return "EMPTY";
		case OPTIONTYPE.SPEED:
			return "EMPTY";

		case OPTIONTYPE.INFO:
			if( val == 0 ) {
				return opt_tag_cross;
			} else if( val == 1 ) {
				return opt_tag_points;
			}
			return opt_tag_tick;

		case OPTIONTYPE.QUALITY:
			if( val == 1 ) {
				return opt_tag_points;
			} else if( val > 1 ) {
				return opt_tag_tick;
			} else {
				return opt_tag_cross;
			}

		case OPTIONTYPE.SHADOWS:
			return (val == 0) ? opt_tag_cross : opt_tag_tick;
		}

		return "EMPTY";
	}
	
	private void ScrollWheel( ref POINTER_INFO ptr ) {
		if( !wasStarted ) {
			Start();
		}

		if( !Util.IsActiveSafe( gameObject ) ) {
			return;
		}

		if( !Mathf.Approximately( ptr.inputDelta.z, 0 ) ) {
			if( container == null ) {
				return;
			}
			
			UIScrollList sl = container.GetScrollList();
			
			if( sl == null ) {
				return;
			}

			sl.OnInput( ptr );

			return;
		}
	}
	
	/// <summary>
	/// Delegate for pointer input on the slider. It acts only on release, release-off or tap,
	/// snapping the slider to the current step and committing that step with saving.
	/// </summary>
	private void SliderInput( ref POINTER_INFO ptr ) {
		if( !wasStarted ) {
			Start();
		}

		if( !Util.IsActiveSafe( gameObject ) ) {
			return;
		}

		if( ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE &&
		    ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE_OFF &&
		    ptr.evt != POINTER_INFO.INPUT_EVENT.TAP ) {
			return;
		}

		// Step to slider position: for a 0..2 range and currentValue 1, Value becomes (1 - 0) / (2
		// - 0) = 0.5.
		slider.Value = (float)( currentValue - minval ) / (float)( maxval - minval );

		SetOptionValue( currentValue, true );
	}

	/// <summary>
	/// Value-changed delegate, fired while dragging. It rounds the slider position to a step and,
	/// only when the step changes, refreshes the knob and hands the step to ChangeValueOnProcess.
	/// </summary>
	private void SliderChanged( IUIObject obj ) {
		if( !wasStarted ) {
			Start();
		}

		if( !Util.IsActiveSafe( gameObject ) ) {
			return;
		}
		
		float val = slider.Value;
		
		// Slider position to step: for a 0..2 range and Value 0.7, minval + 0.7 * 2 = 1.4, which
		// rounds to step 1.
		int valtoset = Mathf.RoundToInt( minval + val * ( maxval - minval ) );
		
		if( valtoset == currentValue ) {
			return;
		}

		currentValue = valtoset;
		knobtext.Text = getCurrentString( currentValue );
		IgIconsTools.SetupIcon( knobicon, IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon( getCurrentIcon( currentValue ), false ) );

		ChangeValueOnProcess( currentValue );
	}
	
	/// <summary>
	/// During a drag only the three volume types apply their value, without saving, so the new
	/// volume can be heard at once; all other types wait for the release in SliderInput.
	/// </summary>
	private void ChangeValueOnProcess( int cur ) {
		switch( sliderType ) {
		case OPTIONTYPE.MUSIC:
		case OPTIONTYPE.EFFECTS:
		case OPTIONTYPE.GUISOUND:
			SetOptionValue( cur, false );
			break;
		}
	}
	
	/// <summary>
	/// Writes step cur into the option selected by sliderType. Most branches go through
	/// IgGUIManager.ChangeValue, whose callback gets a changed flag; the follow-up work and the
	/// save run only when that flag is set. When save is false, the value is applied but
	/// SaveOptions is not called.
	/// </summary>
	private void SetOptionValue( int cur, bool save ) {
		switch( sliderType ) {
		case OPTIONTYPE.APHP:
			// For these on/off flags, only step 1 means true.
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showSpentAp, cur == 1, save );
			break;
		case OPTIONTYPE.ENEMIES_GUN:
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showEnemyAttackRange, cur == 1, save );
			break;
		case OPTIONTYPE.ENEMIES_VIEW:
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showEnemyVisibilityRadius, cur == 1, save );
			break;
		case OPTIONTYPE.ENEMIES_WALK:
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showEnemyWalkRadius, cur == 1, save );
			break;

		case OPTIONTYPE.TEAM_ATTACK:
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showAllyCanAttackCells, cur == 1, save );
			break;
		case OPTIONTYPE.TEAM_GUN:
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showAllyAttackRange, cur == 1, save );
			break;
		case OPTIONTYPE.TEAM_KICK:
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showAllyCloseAttack, cur == 1, save );
			break;
		case OPTIONTYPE.TEAM_WALK:
			ChangeBoolMeshOption( ref IgSingletonClassic<IgGameOptions>.instance.showAllyWalkRadius, cur == 1, save );
			break;

		case OPTIONTYPE.VIBRATION:
			// Vibration plays one vibration when the setting changes.
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref IgSingletonClassic<IgGameOptions>.instance.vibrationEnabled, cur == 1, delegate( bool changed ) {
				if( changed ) {
					IgApp.Vibrate();

					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;

		case OPTIONTYPE.MUSIC:
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<int>( ref IgSingletonClassic<IgGameOptions>.instance.musicVolume, cur, delegate( bool changed ) {
				if( changed ) {
					IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.setMusicVolume( cur );

					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;
		case OPTIONTYPE.EFFECTS:
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<int>( ref IgSingletonClassic<IgGameOptions>.instance.sfxVolume, cur, delegate( bool changed ) {
				if( changed ) {
					IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.setSfxVolume( cur );

					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;
		case OPTIONTYPE.GUISOUND:
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<int>( ref IgSingletonClassic<IgGameOptions>.instance.guiSoundVolume, cur, delegate( bool changed ) {
				if( changed && IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated ) {
					IgSingletonMonoBehaviour<IgGUIManager>.instance.SetGUISoundVolume( cur );

					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;

		case OPTIONTYPE.SPEED:
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<int>( ref IgSingletonClassic<IgGameOptions>.instance.animationSpeed, cur, delegate( bool changed ) {
				if( changed ) {
					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;
		
		case OPTIONTYPE.INFO:
			// INFO stores the step through SetShowInfo and then refreshes the scene mesh and the
			// unit state bars when those UI singletons exist.
			if( IgSingletonClassic<IgGameOptions>.instance.showInfographics != cur ) {
				IgSingletonClassic<IgGameOptions>.instance.SetShowInfo( cur );

				if( save ) {
					SaveOptions();
				}

				if( IgSingletonMonoBehaviour<IgSceneUI>.isInstantiated ) {
					IgSingletonMonoBehaviour<IgSceneUI>.instance.UpdateMesh();
				}

				if( IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated ) {
					if( IgSingletonClassic<IgGameOptions>.instance.showUnitBars ) {
						IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitStates( IgSingletonClassic<IgGameOptions>.i );
					} else {
						IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitStates( IgSingletonClassic<IgGameOptions>.i );
					}
				}
			}
			break;

		case OPTIONTYPE.FAST_AI:
			// Inverted mapping: step 1 sets fastAI to false and step 0 sets it to true, matching
			// OnChangeOptions, which reads true back as 0.
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref IgSingletonClassic<IgGameOptions>.instance.fastAI, cur != 1, delegate( bool changed ) {
				if( changed ) {
					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;
		
		case OPTIONTYPE.CUSTOM_ONOFF:
			// The getter is checked first so an unchanged value never reaches the custom setter.
			if( CustomSetOptionValue != null && CustomGetOptionValue != null && CustomGetOptionValue() != cur ) {
				CustomSetOptionValue( cur, save );
			}
			break;

		case OPTIONTYPE.ICLOUD:
			// Without cloud availability the change runs against a local that is discarded, so
			// saveInICloud is not written.
			if( !IgCloudManager.isCloudAvailable ) {
				bool tmpval = false;
				IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref tmpval, cur == 1, ( changed ) => {
				} );
			} else {
				IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref IgSingletonClassic<IgGameOptions>.instance.saveInICloud, cur == 1, delegate( bool changed ) {
					if( changed ) {
						if( save ) {
							SaveOptions();
						}
					}
				} );
			}
			break;

		case OPTIONTYPE.QUALITY:
			// Quality is saved straight through IgGameOptions.Save, and the change is scheduled
			// with ChangeQualityLevelLater. The label showing a pending change is updated only on
			// this saving path.
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<int>( ref IgSingletonClassic<IgGameOptions>.instance.qualityLevel, cur, delegate( bool changed ) {
				if( changed ) {
					if( save ) {
						IgSingletonClassic<IgGameOptions>.instance.ChangeQualityLevelLater();
						IgSingletonClassic<IgGameOptions>.instance.Save();
						// from now on, we could not properly roll back our current graphic settings
						// because they won't be applied until next startup

						UpdateChangedQualitySign();
					}
				}
			} );
			break;

		case OPTIONTYPE.UNIT_BARS:
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref IgSingletonClassic<IgGameOptions>.instance.showUnitBars, cur == 1, delegate( bool changed ) {
				if( changed ) {
					IgSingletonClassic<IgGameOptions>.instance.UpdateShowInfo();
					IgSingletonClassic<IgGameOptions>.instance.ChangeOptionsEvent();

					if( save ) {
						SaveOptions();
					}

					if( IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated ) {
						if( IgSingletonClassic<IgGameOptions>.instance.showUnitBars ) {
							IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitStates( IgSingletonClassic<IgGameOptions>.i );
						} else {
							IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitStates( IgSingletonClassic<IgGameOptions>.i );
						}
					}
				}
			} );
			break;

		case OPTIONTYPE.UNIT_CLICK_TYPE:
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref IgSingletonClassic<IgGameOptions>.instance.unitClickType, cur == 1, delegate( bool changed ) {
				if( changed ) {
					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;

		case OPTIONTYPE.SHADOWS:
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<int>( ref IgSingletonClassic<IgGameOptions>.instance.shadowsMode, cur, delegate( bool changed ) {
				if( changed ) {
					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;

		case OPTIONTYPE.TUTORIAL_TACTICS:
			// Inverted mapping: step 0 enables the tutorial, and OnChangeOptions reads an enabled
			// tutorial back as 0.
			IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref IgSingletonClassic<IgGameOptions>.instance.tutorialEnabled, cur == 0, delegate( bool changed ) {
				if( changed ) {
					if( save ) {
						SaveOptions();
					}
				}
			} );
			break;
		}
	}
	
	/// <summary>
	/// Shared path for the infographic flags. On a real change it recomputes the show-info state,
	/// raises the options event, optionally saves and rebuilds the scene mesh when IgSceneUI
	/// exists.
	/// </summary>
	private void ChangeBoolMeshOption( ref bool opt, bool val, bool save ) {
		IgSingletonMonoBehaviour<IgGUIManager>.instance.ChangeValue<bool>( ref opt, val, delegate( bool changed ) {
			if( changed ) {
				IgSingletonClassic<IgGameOptions>.instance.UpdateShowInfo();
				IgSingletonClassic<IgGameOptions>.instance.ChangeOptionsEvent();

				if( save ) {
					SaveOptions();
				}

				if( IgSingletonMonoBehaviour<IgSceneUI>.isInstantiated ) {
					IgSingletonMonoBehaviour<IgSceneUI>.instance.UpdateMesh();
				}
			}
		} );
	}

	/// <summary>
	/// Saving here consists only of raising ChangeOptionsEvent on the options object.
	/// </summary>
	private void SaveOptions() {
		IgSingletonClassic<IgGameOptions>.instance.ChangeOptionsEvent();
	}

	/// <summary>
	/// Refreshes the slider from the stored options and starts the component first when needed.
	/// </summary>
	public void UpdateValue() {
		if( !wasStarted ) {
			Start();
		}

		OnChangeOptions();
	}

	/// <summary>
	/// Applies a step to the option without saving and without moving the slider or the knob
	/// display.
	/// </summary>
	public void UpdateValue( int val ) {
		if( !wasStarted ) {
			Start();
		}

		SetOptionValue( val, false );
	}
	
	private void OnChangeOptions() {
		OnChangeOptions( false );
	}

	/// <summary>
	/// Reads the current option into valtoset and sets needUpdate when the slider should show it.
	/// Only a value different from currentValue changes the display, the slider position and the
	/// stored option, the last with saving. The mute flag silences the slider while it is moved.
	/// </summary>
	private void OnChangeOptions( bool mute ) {
		bool needUpdate = false;

		int valtoset = 0;
		
		switch( sliderType ) {
		case OPTIONTYPE.INFO:
			// INFO is derived from nine display flags: none set gives step 0, all nine give 2, and
			// any mix gives 1. For example, three flags on gives boo = 3 and so step 1.
			int boo = ( !IgSingletonClassic<IgGameOptions>.instance.showAllyAttackRange ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showAllyCanAttackCells ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showAllyCloseAttack ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showAllyWalkRadius ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showEnemyWalkRadius ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showEnemyAttackRange ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showEnemyVisibilityRadius ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showSpentAp ? 0 : 1 ) +
				( !IgSingletonClassic<IgGameOptions>.instance.showUnitBars ? 0 : 1 );

			if( boo == 0 ) {
				if( currentValue == 2 || currentValue == 1 || currentValue == -1 ) {
					valtoset = 0;
					needUpdate = true;
				}
			}

			if( boo == 9 ) {
				if( currentValue == 0 || currentValue == 1 || currentValue == -1 ) {
					valtoset = 2;
					needUpdate = true;
				}
			}

			if( boo > 0 && boo < 9 ) {
				if( currentValue != 1 || currentValue == -1 ) {
					valtoset = 1;
					needUpdate = true;
				}
			}
			break;

		case OPTIONTYPE.APHP:
		case OPTIONTYPE.TEAM_ATTACK:
		case OPTIONTYPE.TEAM_GUN:
		case OPTIONTYPE.TEAM_KICK:
		case OPTIONTYPE.TEAM_WALK:
		case OPTIONTYPE.ENEMIES_GUN:
		case OPTIONTYPE.ENEMIES_VIEW:
		case OPTIONTYPE.ENEMIES_WALK:
		case OPTIONTYPE.UNIT_BARS:
			// When infographics are fully off (0) or fully on (2), each per-flag slider is forced
			// to 0 or 1 to match. Otherwise it shows its own flag. In every branch needUpdate ends
			// true.
			if( IgSingletonClassic<IgGameOptions>.instance.showInfographics == 0 && currentValue != 0 ) {
				valtoset = 0;
				needUpdate = true;
			}

			if( IgSingletonClassic<IgGameOptions>.instance.showInfographics == 2 && currentValue != 1 ) {
				valtoset = 1;
				needUpdate = true;
			}

			if( !needUpdate ) {
				switch( sliderType ) {
				case OPTIONTYPE.APHP:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showSpentAp ? 0 : 1;
					break;
				case OPTIONTYPE.ENEMIES_GUN:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showEnemyAttackRange ? 0 : 1;
					break;
				case OPTIONTYPE.ENEMIES_VIEW:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showEnemyVisibilityRadius ? 0 : 1;
					break;
				case OPTIONTYPE.ENEMIES_WALK:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showEnemyWalkRadius ? 0 : 1;
					break;

				case OPTIONTYPE.TEAM_ATTACK:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showAllyCanAttackCells ? 0 : 1;
					break;
				case OPTIONTYPE.TEAM_GUN:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showAllyAttackRange ? 0 : 1;
					break;
				case OPTIONTYPE.TEAM_KICK:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showAllyCloseAttack ? 0 : 1;
					break;
				case OPTIONTYPE.TEAM_WALK:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showAllyWalkRadius ? 0 : 1;
					break;

				case OPTIONTYPE.UNIT_BARS:
					valtoset = !IgSingletonClassic<IgGameOptions>.instance.showUnitBars ? 0 : 1;
					break;
				}
				needUpdate = true;
			}
			break;

		case OPTIONTYPE.UNIT_CLICK_TYPE:
			valtoset = !IgSingletonClassic<IgGameOptions>.instance.unitClickType ? 0 : 1;
			needUpdate = true;
			break;

		case OPTIONTYPE.MUSIC:
			valtoset = IgSingletonClassic<IgGameOptions>.instance.musicVolume;
			needUpdate = true;
			break;
		case OPTIONTYPE.EFFECTS:
			valtoset = IgSingletonClassic<IgGameOptions>.instance.sfxVolume;
			needUpdate = true;
			break;
		case OPTIONTYPE.GUISOUND:
			valtoset = IgSingletonClassic<IgGameOptions>.instance.guiSoundVolume;
			needUpdate = true;
			break;

		case OPTIONTYPE.SPEED:
			valtoset = IgSingletonClassic<IgGameOptions>.instance.animationSpeed;
			needUpdate = true;
			break;

		case OPTIONTYPE.VIBRATION:
			valtoset = !IgSingletonClassic<IgGameOptions>.instance.vibrationEnabled ? 0 : 1;
			needUpdate = true;
			break;
		
		case OPTIONTYPE.CUSTOM_ONOFF:
			if( CustomGetOptionValue != null ) {
				valtoset = CustomGetOptionValue();
				needUpdate = true;
			}
			break;

		case OPTIONTYPE.ICLOUD:
			valtoset = ( !IgSingletonClassic<IgGameOptions>.instance.saveInICloud || !IgCloudManager.isCloudAvailable ) ? 0 : 1;
			needUpdate = true;
			break;

		case OPTIONTYPE.FAST_AI:
			// FAST_AI and TUTORIAL_TACTICS read back inverted, mirroring the writes in
			// SetOptionValue.
			valtoset = IgSingletonClassic<IgGameOptions>.instance.fastAI ? 0 : 1;
			needUpdate = true;
			break;

		case OPTIONTYPE.QUALITY:
			valtoset = IgSingletonClassic<IgGameOptions>.instance.qualityLevel;
			needUpdate = true;
			UpdateChangedQualitySign();
			break;

		case OPTIONTYPE.SHADOWS:
			valtoset = IgSingletonClassic<IgGameOptions>.instance.shadowsMode;
			needUpdate = true;
			break;

		case OPTIONTYPE.TUTORIAL_TACTICS:
			valtoset = IgSingletonClassic<IgGameOptions>.instance.tutorialEnabled ? 0 : 1;
			needUpdate = true;
			break;
		}
		
		if( needUpdate && valtoset != currentValue ) {
			// currentValue is set before the commit below, so any refresh that the commit triggers
			// finds valtoset equal and stops there.
			currentValue = valtoset;
			knobtext.Text = getCurrentString( currentValue );
			IgIconsTools.SetupIcon( knobicon, IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon( getCurrentIcon( currentValue ), false ) );

			// A null resource in a using statement is allowed and is not disposed, so sounds are
			// disabled only when mute is true.
			using( ( mute ) ? new UISlider.TemporaryDisableSounds( slider ) : null ) {
				slider.Value = (float)( currentValue - minval ) / (float)( maxval - minval );
			}

			SetOptionValue( currentValue, true );
		}
	}

	/// <summary>
	/// Unsubscribes from the options event only while the options singleton still exists, so that
	/// teardown does not touch a destroyed one.
	/// </summary>
	private void OnDestroy() {
		if( IgSingletonClassic<IgGameOptions>.isInstantiated ) {
			IgSingletonClassic<IgGameOptions>.instance.OnChangeOptions -= OnChangeOptions;
		}
	}
	
	/// <summary>
	/// On the first enable this starts the component, which already syncs; later enables refresh
	/// from the options. Cloud and vibration sliders, and the helper's empty button, are enabled
	/// only where the feature is available.
	/// </summary>
	private void OnEnable() {
		if( !wasStarted ) {
			Start();
		} else {
			OnChangeOptions();
		}

		switch( sliderType ) {
		case OPTIONTYPE.ICLOUD:
			if( slider != null ) {
				slider.controlIsEnabled = IgCloudManager.isCloudAvailable;
			}
			if( sliderHelper != null ) {
				sliderHelper.emptyButton.controlIsEnabled = IgCloudManager.isCloudAvailable;
			}
			break;
		case OPTIONTYPE.VIBRATION:
			bool isSupported = IgSingletonClassic<IgGameOptions>.instance.IsVibrationSupported();
			if( slider != null ) {
				slider.controlIsEnabled = isSupported;
			}
			if( sliderHelper != null ) {
				sliderHelper.emptyButton.controlIsEnabled = isSupported;
			}
			break;
		}

		// The knob icon is set up again when its renderer has lost its material.
		if( knobicon != null && knobicon.renderer != null && knobicon.renderer.sharedMaterial == null ) {
			IgIconsTools.SetupIcon( knobicon, IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon( getCurrentIcon( currentValue ), false ) );
		}
	}
	
	/// <summary>
	/// On disable, once started and with both UI managers alive, the knob and the slider are
	/// released from UIManager targeting. The slider is snapped back to the committed step and,
	/// except for CUSTOM_ONOFF, the step is saved.
	/// </summary>
	private void OnDisable() {
		if( !wasStarted ) {
			return;
		}
		
		if( !IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated ) {
			return;
		}
		
		if( !UIManager.IsInstantiated ) {
			return;
		}

		if( slider == null || slider.GetKnob() == null ) {
			return;
		}

		UIManager.instance.Detarget( slider.GetKnob() );
		UIManager.instance.Detarget( slider );

		slider.Value = (float)( currentValue - minval ) / (float)( maxval - minval );
		if( sliderType != OPTIONTYPE.CUSTOM_ONOFF ) {
			SetOptionValue( currentValue, true );
		}
	}

	/// <summary>
	/// Blocks or allows user input on the slider; it does nothing before Start has created the
	/// slider.
	/// </summary>
	public void Lock( bool locked ) {
		if( slider == null ) {
			return;
		}

		slider.controlIsEnabled = !locked;
	}

	/// <summary>
	/// When no music is playing, this starts the music for the current context: the start screen
	/// when startGame is set, otherwise the main menu or the mission music, depending on which
	/// singleton exists.
	/// </summary>
	public static void OnShowMusicOptions( bool startGame ) {
		if( IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.isPlaying ) {
			return;
		}

		if( startGame ) {
			IgSteamStartScreen.PlayStartMusic( true );
		} else if( IgSingletonMonoBehaviour<IgMainMenu_Logic>.isInstantiated ) {
			IgMainMenu_Logic.PlayMenuMusic( true );
		} else if( IgSingletonMonoBehaviour<IgGame>.isInstantiated ) {
			IgSingletonMonoBehaviour<IgGame>.i.PlayMissionMusic( true );
		}
	}

	/// <summary>
	/// Stops the audio manager if music was left playing with the music volume at or below zero.
	/// </summary>
	public static void OnHideMusicOptions() {
		if( IgSingletonClassic<IgGameOptions>.instance.musicVolume <= 0 &&
		   IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.isPlaying ) {
			IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.StopManager();
		}
	}

	/// <summary>
	/// Only the ICLOUD slider depends on the cloud service being present; every other type reports
	/// itself available.
	/// </summary>
	public bool IsAvailable() {
		switch( sliderType ) {
		case OPTIONTYPE.ICLOUD:
			return IgCloudManager.isCloudServicePresent;
		}

		return true;
	}

	/// <summary>
	/// Shows changeText while the stored quality level differs from the level currently in effect.
	/// </summary>
	private void UpdateChangedQualitySign() {
		if( changeText == null ) {
			return;
		}

		bool show = ( IgSingletonClassic<IgGameOptions>.i.qualityLevel != IgGameOptions.GetCurrentQualityLevel() );
		changeText.SetRenderableRecursively( show );
	}

	public enum OPTIONTYPE {
		MUSIC,
		EFFECTS,
		GUISOUND,
		VIBRATION,
		SPEED,
		INFO,
		APHP,
		TEAM_ATTACK,
		TEAM_GUN,
		TEAM_KICK,
		TEAM_WALK,
		ENEMIES_GUN,
		ENEMIES_VIEW,
		ENEMIES_WALK,
		CUSTOM_ONOFF,
		FAST_AI,
		ICLOUD,
		QUALITY,
		UNIT_BARS,
		UNIT_CLICK_TYPE,
		SHADOWS,
		TUTORIAL_TACTICS
	}

}
