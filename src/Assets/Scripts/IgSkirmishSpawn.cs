/*
 * Ties a spawn point's IgAutoSpawn component to a range of skirmish waves and to the skirmish
 * modes it serves. Start parses the waves text into a start and end wave and caches the
 * IgAutoSpawn, so accessors reading autoSpawn work only after Start has run. Callers test a wave
 * with CheckForWave and CheckForMode. The static DoSpawn coroutine spawns only for player-side
 * waves: it shuffles, prepares spawns for the wave's turn and hands SpawnAnimation to
 * IgAutoSpawn.SpawnCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
 
/// <summary>
/// Control of automatic unit spawnin.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(IgAutoSpawn))]
[RequireComponent(typeof(StoreInformation))]
[SaveGameSerialize]
public class IgSkirmishSpawn : MonoBehaviour
{
	public enum SpawnMode
	{
		ALL,
		ROUND,
		INFINITY,
	}
	
	[SerializeField]
	[DoNotSerialize]
	private SpawnMode spawnMode;  

	[DoNotSerialize]
	private IgAutoSpawn autoSpawn;
	[DoNotSerialize]
	[SerializeField]
	private string waves = "1";
	[DoNotSerialize]
	private int waveStart = 1;
	[DoNotSerialize]
	private int waveEnd = 1;
	
	#region Init 

	public void Start()
	{
		ParseWaves();
		LoadAutoSpawnRef();
	}
	
	/// <summary>
	/// Accepts "a-b" or a single number: "3 - 7" gives waveStart 3 and waveEnd 7, and "5" gives
	/// both 5. A leading '-' or an empty side falls through to parsing the whole string, so "-2"
	/// gives both -2. On a FormatException the fields keep their earlier values, which default to
	/// 1. With "4-x", waveStart becomes 4 while waveEnd stays unchanged.
	/// </summary>
	private void ParseWaves()
	{
		try
		{
			if (waves != null)
			{
				int delimiterIndex = waves.IndexOf('-');
				if (delimiterIndex > 0)
				{
					String waveStartStr = waves.Substring(0, delimiterIndex).Trim(new char[]{' '});
					String waveEndStr = waves.Substring(delimiterIndex + 1).Trim(new char[]{' '});
	
					if ((waveStartStr.Length != 0) && (waveEndStr.Length != 0))
					{
						waveStart = Int32.Parse(waveStartStr);
						waveEnd = Int32.Parse(waveEndStr);
						return;
					}
				}
			}
			waveStart = waveEnd = Int32.Parse(waves);
		}
		catch (FormatException) {}
	}
	
	private void LoadAutoSpawnRef()
	{
		autoSpawn = gameObject.GetComponent<IgAutoSpawn>();
	}
	#endregion


	#region Accessors
	
	/// <summary>
	/// Inclusive at both ends, so a range of 2-4 accepts waves 2, 3 and 4.
	/// </summary>
	public bool CheckForWave(IgSkirmishWave wave)
	{
		return ((wave.GetNumber() >= GetStartWave()) 
			 && (wave.GetNumber() <= GetEndWave()));
	}
	
	/// <summary>
	/// ALL matches every skirmish mode, ROUND matches only NORMAL, and INFINITY matches only
	/// INFINITY.
	/// </summary>
	public bool CheckForMode(IgSkirmishScript.SkirmishMode skirmishMode)
	{
		if (spawnMode == SpawnMode.ALL)
		{
			return true;
		}
		else if (skirmishMode == IgSkirmishScript.SkirmishMode.NORMAL
			  && spawnMode == SpawnMode.ROUND)
		{
			return true;
		}
		else if (skirmishMode == IgSkirmishScript.SkirmishMode.INFINITY
			  && spawnMode == SpawnMode.INFINITY)
		{
			return true;
		}
		return false;
	}
	
	public int GetStartWave()
	{
		return waveStart;
	}
	
	public int GetEndWave()
	{
		return waveEnd;
	}
	
	public IgAutoSpawn GetAutoSpawn()
	{
		return autoSpawn;
	}

	public Boolean IsAllSpawnFinished()
	{
		return autoSpawn.isFinishedSpawn;
	}

	/// <summary>
	/// True when nextSpawnTime is the turn after the wave's current one, e.g. turn 3 needs 4.
	/// </summary>
	public Boolean CheckSpawnNextTurn(IgSkirmishWave wave)
	{
		return (autoSpawn.nextSpawnTime == (wave.GetTurn() + 1));
	}

	public void Activate(Boolean active)
	{
		autoSpawn.enabled = active;
	}
	#endregion
	
	
	#region Spawnin

	public static void PrepareSpawn()
	{
		IgAutoSpawn.SetBaseParameters();
	}

	/// <summary>
	/// Stops at the first filtered spawn point with enemySpawnCountSum above zero; an empty
	/// collection gives false.
	/// </summary>
	public static Boolean PositiveSpawnCountLeft(IgSkirmishSpawnFilter spawnFilter)
	{
		List<IgSkirmishSpawn> filteredSpawns = spawnFilter.GetFilteredCollection();
		foreach (IgSkirmishSpawn spawnPoint in filteredSpawns)
		{
			if (spawnPoint.GetAutoSpawn().enemySpawnCountSum > 0)
			{
				return true;
			}
		}
		return false;
	}
	
	public static IEnumerator DoSpawn(IgSkirmishWave wave)
	{
		//wave start
		if (wave.GetSide() == IgUnit.GameSide.PLAYER)
		{
			yield return Spawn(wave);
		}
	}
	
	private static IEnumerator Spawn(IgSkirmishWave wave)
	{
		//spawn to allow make turns
		int spawnTurn = wave.GetTurn();
		IgAutoSpawn.Shuffle();
		IgAutoSpawn.PreparedSpawn[] preparedSpawns = IgAutoSpawn.PrepareSpawnParameters(spawnTurn);
		// When nothing was prepared, null or empty, the coroutine ends without spawning.
		if ((preparedSpawns != null) && (preparedSpawns.Length > 0))
		{
			yield return IgAutoSpawn.SpawnCoroutine(preparedSpawns, SpawnAnimation, false, null);
		}
	}

	private static IEnumerator SpawnAnimation(IgAutoSpawn aspawn, IgUnit unit, IgCoord endPoind)
	{
		// The camera wait is built before the walk starts, and the look-at thread is stopped only
		// after the unit is no longer busy and that wait has passed.
		IgCameraThread thr = IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(unit, true));
		var thrWait = new IgMissionScript.WaitForSeconds(IgSingletonMonoBehaviour<IgCamera>.i.motion.time);
		yield return null; //to compensate camera transition
		IgSkirmishScript.FocusAtWalk(unit, endPoind, 2);
		while (unit.IsBusy())
		{
			yield return null;
		}
		yield return thrWait;
		if (thr != null)
		{
			thr.Stop();
		}
		yield return null; //to compensate destruction callback
	}
	
	#endregion	
}
