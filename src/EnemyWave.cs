/*
 * Spawns enemies in ordered groups and reports completion once as many deaths as listed enemies
 * have been counted. Awake totals the enemies and subscribes to the death event. StartWave
 * releases the first group. Each counted death then checks completion and may start the pending
 * group through SpawnNext, which runs one InstantiateCoroutine per enemy.
 */
using System.Collections;
using System.Collections.Generic;
using DV.Events;
using UnityEngine;
using UnityEngine.Events;

public class EnemyWave : MonoBehaviour
{
	[System.Serializable]
	public class EnemySpawn
	{
		public List<EnemyPosition> Enemies;

		/// <summary>
		/// Deaths counted against this group while it is pending. Only the first group is checked
		/// with no death added, so a first group with 0 here spawns on StartWave, while the default
		/// 1 makes it wait for a death.
		/// </summary>
		public int DeathsNeeded = 1;

		public float delay = 0f;

		[System.NonSerialized]
		public int deathsSoFar = 0;
	}

	[System.Serializable]
	public class EnemyPosition
	{
		public GameObject Prefab;
		public Transform Position;

		public float Delay = 0f;
	}

	public List<EnemySpawn> EnemyQueue;
	public GameObjectGameEvent EnemyDead;
	public UnityEvent WaveDone;
	public VirtualCameraHandler cameraHandler = null;

	[System.NonSerialized] public EnemyWaveGroup WaveGroup;

	/// <summary>
	/// SpawnNext advances this before its delay, so deaths during that delay count toward the
	/// following group.
	/// </summary>
	private int nextIndex = 0;

	private int totalDeaths;

	/// <summary>
	/// Example: groups of 2 and 1 enemies give 3, so the wave is done after 3 counted deaths.
	/// </summary>
	private int maxDeaths = 0;

	[System.NonSerialized]
	public bool Done = false;

	void Awake()
	{
		EnemyDead.AddListener(gameObject, OnEnemyDead);
		for (int i = 0; i < EnemyQueue.Count; i++)
		{
			maxDeaths += EnemyQueue[i].Enemies.Count;
		}
	}

	void Start()
	{
		// Start runs after every Awake, so WaveGroup is already set. A wave with no enemies
		// finishes here.
		CheckDone();
	}

	public bool isDone()
	{
		return Done;
	}

	void CheckDone()
	{
		if (Done) return;
		if (totalDeaths >= maxDeaths)
		{
			Done = true;
			WaveDone.Invoke();
			WaveGroup?.WaveFinished(this);
			cameraHandler?.Exit();
		}
	}

	public void StartWave()
	{
		TrySpawnEnemy(false);
		cameraHandler?.Enter();
	}

	void TrySpawnEnemy(bool increaseDeathCount)
	{
		if (Done)
		{
			return;
		}
		else if (nextIndex >= EnemyQueue.Count)
		{
			// Do nothing; all have spawned
		}
		else
		{
			EnemySpawn spawnstruct = EnemyQueue[this.nextIndex];
			if (increaseDeathCount)
			{
				spawnstruct.deathsSoFar++;
			}
			if (spawnstruct.deathsSoFar == spawnstruct.DeathsNeeded)
			{
				StartCoroutine(SpawnNext());	
			}
		}
	}

	bool OnEnemyDead(Context ctx, GameObject go)
	{
		// Instantiated enemies are parented to this transform. Scene enemies must already be
		// children to be counted.
		if (go.transform.IsChildOf(this.transform))
		{
			totalDeaths++;
			CheckDone();
			TrySpawnEnemy(true);
		}
		return false;
	}

	public IEnumerator SpawnNext()
	{
		if (Done)
		{
			yield break;
		}
		if (nextIndex >= EnemyQueue.Count)
		{
			// Do nothing; all have spawned
		}
		else
		{
			EnemySpawn spawnstruct = EnemyQueue[this.nextIndex];
			nextIndex++;
			if (spawnstruct.delay > 0f)
			{
				yield return new WaitForSeconds(spawnstruct.delay);
			}
			for (int i = 0; i < spawnstruct.Enemies.Count; i++)
			{
				StartCoroutine(InstantiateCoroutine(spawnstruct.Enemies[i]));
			}
		}
	}

	public IEnumerator InstantiateCoroutine(EnemyPosition enemy)
	{
		if (enemy.Delay > 0f)
		{
			yield return new WaitForSeconds(enemy.Delay);
		}

		GameObject enemyInstance;
		// An object in no valid scene is an asset. It is deactivated around Instantiate so the
		// copy starts inactive, then restored.
		if (!enemy.Prefab.scene.IsValid())
		{  // prefab isn't from scene, it's asset. Need to instantiate it.
			enemy.Prefab.SetActive(false);
			enemyInstance = GameObject.Instantiate(enemy.Prefab, enemy.Position.position, enemy.Position.rotation, transform);
			enemy.Prefab.SetActive(true);
		} else { // prefab already instantiated as a part of level's asset bundle
			enemyInstance = enemy.Prefab; 
		}

		ProximityEnabler proximityEnabler = enemyInstance.GetComponent<ProximityEnabler>();
		if (proximityEnabler != null)
		{
			proximityEnabler.disableOnStart = false;
		}
		enemyInstance.SetActive(true);
	}
}
