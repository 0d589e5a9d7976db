/*
 * Collects child EnemyWave components and gives each a back-reference in Awake. It starts them
 * together and invokes AllWavesDone once every enabled wave is Done; disabled waves are skipped in
 * that check.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnemyWaveGroup : MonoBehaviour
{
	public UnityEvent AllWavesDone;

	EnemyWave[] waves;

	void Awake()
	{
		waves = GetComponentsInChildren<EnemyWave>();
		foreach(EnemyWave wave in waves)
		{
			wave.WaveGroup = this;
		}
	}

	public void WaveFinished(EnemyWave wave)
	{
		bool allDone = true;
		foreach(EnemyWave curwave in waves)
		{
			if (!curwave.enabled)
			{
				continue; 
			}
			if (!curwave.Done)
			{
				allDone = false;
				break;
			}
		}

		if (allDone)
		{
			AllWavesDone.Invoke();
		}
	}

	public void StartWaves()
	{
		foreach(EnemyWave wave in waves)
		{
			wave.StartWave();
		}
	}
}
