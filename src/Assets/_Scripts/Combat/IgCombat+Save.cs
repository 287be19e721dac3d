/*
 * Runtime-only state: the interception coroutine tracker and the enemies spawned per difficulty,
 * which SetDifficulty uses.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class IgCombat
{
    [DoNotSerialize]
    readonly IgRunningCoroutine runningCoroutineIntercept = new IgRunningCoroutine();

    [DoNotSerialize]
    readonly List<SpawnedEnemy> spawnedEnemies = new List<SpawnedEnemy>();

    [DoNotSerialize]
    struct SpawnedEnemy
    {
        public IgUnit enemy;
        public IgMissionDifficulty difficulty;
    }
}
