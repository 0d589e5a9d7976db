/*
 * Drives a wall of BladeShooter components as a group, either by sweeping one call over every
 * shooter, by picking the shooters that come first after sorting around an x position, or by
 * running timed coroutine patterns. The nearest-first methods copy shooterList into a buffer, set
 * the static BladeShooter.referenceX, and then sort with a BladeShooter as the comparer, so
 * referenceX must be set right before each sort. The looping patterns share the coreographyRunning
 * flag. Each sets the flag when it starts, and StopBladeCoreography clears it, which ends every
 * running pattern at its next check.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public class BladeShooterWall : MonoBehaviour
{
	/// <summary>
	/// Filled once in Awake with the active BladeShooters on this object and its children, in
	/// hierarchy order. The spaced and paired patterns pick shooters by index arithmetic on this
	/// order.
	/// </summary>
	[System.NonSerialized]
	public List<BladeShooter> shooterList;

	/// <summary>
	/// Shared stop flag that every choreography coroutine reads.
	/// </summary>
	private bool coreographyRunning;

	/// <summary>
	/// Shared by the synchronous nearest-first methods, which finish their whole pass inside one
	/// call, so one buffer can serve all of them.
	/// </summary>
	private List<BladeShooter> bladesBuffer = new List<BladeShooter>();

	/// <summary>
	/// Kept apart from bladesBuffer because HitWaveFrom walks it across frames, and a nearest-first
	/// call in between would re-sort a shared list mid-wave.
	/// </summary>
	private List<BladeShooter> bladesBufferWave = new List<BladeShooter>();

	/// <summary>
	/// Separate for the same reason: PokeBladesSuccession keeps indexing this list across several
	/// frames.
	/// </summary>
	private List<BladeShooter> bladesBufferPokeSuccession = new List<BladeShooter>();

	private void Awake()
	{
		shooterList = new List<BladeShooter>();
		GetComponentsInChildren<BladeShooter>(shooterList);
	}

	public void HideAll()
	{
		for (int i = 0; i < shooterList.Count; i++)
		{
			shooterList[i].Hide(-2f);
		}
	}

	public void ShowAll()
	{
		for (int i = 0; i < shooterList.Count; i++)
		{
			// Show returns an enumerator, so each shooter's show runs as a coroutine owned by this
			// wall.
			StartCoroutine(shooterList[i].Show(2f));
		}
	}

	public void SetBlades(BladeType blade)
	{
		for (int i = 0; i < shooterList.Count; i++)
		{
			shooterList[i].SetBlade(blade);
		}
	}

	public void SetFacing(bool right)
	{
		for (int i = 0; i < shooterList.Count; i++)
		{
			shooterList[i].SetFacing(right);
		}
	}

	public IEnumerator HitWaveFrom(float posX)
	{
		bladesBufferWave.Clear();
		bladesBufferWave.AddRange(shooterList);
		BladeShooter.referenceX = posX;
		// Element 0 only serves as the comparer, so shooterList must not be empty here.
		bladesBufferWave.Sort(bladesBufferWave[0]);
		// The first five in sorted order pop together at 3.5, so the wall needs at least five
		// shooters. The rest follow one every 0.05 s at 4.2; with 12 shooters, the last seven take
		// 0.35 s.
		int firstBunch = 5;
		for (int i = 0; i < firstBunch; i++)
		{
			bladesBufferWave[i].Poke(3.5f, 1f);
		}
		for (int j = firstBunch; j < bladesBufferWave.Count; j++)
		{
			bladesBufferWave[j].Poke(4.2f, 1f);
			yield return new WaitForSeconds(0.05f);
		}
	}

	public void AnticipateBladesIn(Vector3 position, float amount)
	{
		bladesBuffer.Clear();
		bladesBuffer.AddRange(shooterList);
		BladeShooter.referenceX = position.x;
		bladesBuffer.Sort(bladesBuffer[0]);
		// The float comparison rounds a fractional amount up: amount 2.5 lets i run 0, 1 and 2, so
		// three blades anticipate.
		for (int i = 0; i < bladesBuffer.Count && (float)i < amount; i++)
		{
			bladesBuffer[i].Anticipate();
		}
	}

	public IEnumerator PokeBladesSuccession(Vector3 position, float amount)
	{
		bladesBufferPokeSuccession.Clear();
		bladesBufferPokeSuccession.AddRange(shooterList);
		BladeShooter.referenceX = position.x;
		bladesBufferPokeSuccession.Sort(bladesBufferPokeSuccession[0]);
		// The first step pokes the first sorted shooter alone, and each later step pokes the next
		// two, with 0.05 s after every step. The inner i++ takes the second of the pair and the
		// loop's i++ moves on, so amount 5 gives steps of 1, 2 and 2.
		int poked = 0;
		for (int i = 0; i < bladesBufferPokeSuccession.Count && (float)poked < amount; i++)
		{
			if (i == 0)
			{
				bladesBufferPokeSuccession[i].Poke(4.2f, 1f);
				poked++;
			}
			else
			{
				bladesBufferPokeSuccession[i].Poke(4.2f, 1f);
				poked++;
				i++;
				if (i < bladesBufferPokeSuccession.Count && (float)poked < amount)
				{
					bladesBufferPokeSuccession[i].Poke(4.2f, 1f);
					poked++;
				}
			}
			yield return new WaitForSeconds(0.05f);
		}
	}

	public void PokeBladesIn(Vector3 position, float amount)
	{
		bladesBuffer.Clear();
		bladesBuffer.AddRange(shooterList);
		BladeShooter.referenceX = position.x;
		bladesBuffer.Sort(bladesBuffer[0]);
		for (int i = 0; i < bladesBuffer.Count && (float)i < amount; i++)
		{
			bladesBuffer[i].Poke(4.2f, 1f);
		}
	}

	public void AnticipateSpacedBladesIn(Vector3 position, float amount, int separation)
	{
		// Targets come from list indices around the shooter nearest position.x, so the result
		// depends on shooterList order rather than on sorting.
		int closestIndex = getClosestBladeIndex(position.x);
		shooterList[closestIndex].Anticipate();
		for (int i = 1; i < amount; i += separation)
		{
			// These checks skip any target index that would fall outside the list at either end.
			if (closestIndex + separation <= shooterList.Count - 1)
			{
				shooterList[closestIndex + separation].Anticipate();
			}
			if (closestIndex - separation >= 0)
			{
				shooterList[closestIndex - separation].Anticipate();
			}
		}
	}

	public void ShootSpacedBladesIn(Vector3 position, float amount, int separation)
	{
		int closestIndex = getClosestBladeIndex(position.x);
		// Same index pattern as AnticipateSpacedBladesIn, but it fires instead of anticipating.
		shooterList[closestIndex].Shoot();
		for (int i = 1; i < amount; i += separation)
		{
			if (closestIndex + separation <= shooterList.Count - 1)
			{
				shooterList[closestIndex + separation].Shoot();
			}
			if (closestIndex - separation >= 0)
			{
				shooterList[closestIndex - separation].Shoot();
			}
		}
	}

	/// <summary>
	/// Scans x only. The strict comparison keeps the lower index on ties, and an empty list returns
	/// 0. Example: shooters at x -2, 0 and 2 with posX 1 give distances 3, 1 and 1, so index 1
	/// wins.
	/// </summary>
	public int getClosestBladeIndex(float posX)
	{
		float smallerDistance = float.MaxValue;
		int result = 0;
		for (int i = 0; i < shooterList.Count; i++)
		{
			float num = Mathf.Abs(shooterList[i].transform.position.x - posX);
			if (num < smallerDistance)
			{
				smallerDistance = num;
				result = i;
			}
		}
		return result;
	}

	public void ShootBladesIn(Vector3 position, float amount)
	{
		bladesBuffer.Clear();
		bladesBuffer.AddRange(shooterList);
		BladeShooter.referenceX = position.x;
		bladesBuffer.Sort(bladesBuffer[0]);
		for (int i = 0; i < bladesBuffer.Count && (float)i < amount; i++)
		{
			bladesBuffer[i].Shoot();
		}
	}

	public void StartBladeCoreography()
	{
		StartCoroutine(CoreographyCoroutine());
	}

	public void StartBladeCoreography2(float delay)
	{
		StartCoroutine(CoreographyCoroutine2(delay));
	}

	public void StartBladeCoreography3(int amount)
	{
		StartCoroutine(CoreographyCoroutine3(amount));
	}

	public void StartBladeCoreography4(float delay)
	{
		StartCoroutine(CoreographyCoroutine4(delay));
	}

	public void StartCoreographyCoroutineFinalCryShoots(int amount)
	{
		StartCoroutine(CoreographyCoroutineFinalCryShoots(amount));
	}

	public void StartBladeCoreographyFinalCry(float delay, float size)
	{
		// Two copies of the wrap-around sweep run side by side, one starting at index 0 and one at
		// the middle, and a single stop ends both. With 10 shooters the second visits 5 to 9 and
		// then wraps to 0 to 4.
		StartCoroutine(CoreographyCoroutineFinalCry(0, delay, size));
		StartCoroutine(CoreographyCoroutineFinalCry(shooterList.Count / 2, delay, size));
	}

	public void StartCoreographyFinalCryV2()
	{
		StartCoroutine(StartCoreographyCoroutineFinalCryV2());
	}

	/// <summary>
	/// Walks the list in order with one ShootAnticipated every delay seconds and wraps to index 0
	/// after the last shooter. A stop is noticed after the current wait and before the next shot.
	/// </summary>
	public IEnumerator CoreographyCoroutine4(float delay)
	{
		coreographyRunning = true;
		while (coreographyRunning)
		{
			for (int i = 0; i < shooterList.Count; i++)
			{
				yield return new WaitForSeconds(delay);
				if (!coreographyRunning)
				{
					break;
				}
				shooterList[i].ShootAnticipated(0.25f);
			}
		}
	}

	/// <summary>
	/// Pairs close in from both ends: shooters i and Count-1-i anticipate, and 0.5 s later each
	/// moves by size. With 7 shooters the pairs are 0/6, 1/5 and 2/4, and the middle shooter 3 goes
	/// last.
	/// </summary>
	private IEnumerator StartCoreographyCoroutineFinalCryV2()
	{
		coreographyRunning = true;
		float size = 8.5f;
		int speed = 12;
		float anticipation = 0.5f;
		float timebetween = 0.5f;
		int half_spikes = shooterList.Count / 2;
		int i = 0;
		while (i < half_spikes)
		{
			BladeShooter left = shooterList[i];
			BladeShooter right = shooterList[shooterList.Count - 1 - i];
			left.Anticipate();
			right.Anticipate();
			yield return new WaitForSeconds(anticipation);
			left.Move(size, speed, Ease.Linear);
			right.Move(size, speed, Ease.Linear);
			if (!coreographyRunning)
			{
				break;
			}
			// timebetween equals anticipation here, so this wait adds no delay beyond the yield
			// itself.
			yield return new WaitForSeconds(timebetween - anticipation);
			if (!coreographyRunning)
			{
				break;
			}
			if (i == half_spikes - 1 && shooterList.Count % 2 == 1)
			{
				i = half_spikes;
				shooterList[i].Anticipate();
				yield return new WaitForSeconds(anticipation);
				if (!coreographyRunning)
				{
					break;
				}
				shooterList[i].Move(size, speed, Ease.Linear);
				break;
			}
			i++;
		}
		// Finishing without a stop leaves the blades extended; the retraction below runs only
		// after StopBladeCoreography has broken the loop.
		if (coreographyRunning)
		{
			yield break;
		}
		// i equals half_spikes only when the middle shooter of an odd count was reached, so that
		// shooter retracts first.
		if (i == half_spikes)
		{
			shooterList[i].RemoveAnticipation();
			shooterList[i].Move(0f - size, speed * 2, Ease.Linear);
			yield return new WaitForSeconds(0.3f);
		}
		// Retraction walks pairs from the stop index back to index 0. Each pair loses its
		// anticipation and moves by -size at double speed, with 0.3 s between pairs.
		while (i >= 0)
		{
			BladeShooter left2 = shooterList[i];
			BladeShooter right2 = shooterList[shooterList.Count - 1 - i];
			left2.RemoveAnticipation();
			right2.RemoveAnticipation();
			left2.Move(0f - size, speed * 2, Ease.Linear);
			right2.Move(0f - size, speed * 2, Ease.Linear);
			yield return new WaitForSeconds(0.3f);
			i--;
		}
	}

	/// <summary>
	/// Two interleaved sets of groups, each group amount shooters wide, alternate: one set
	/// anticipates, and 3 s later it shoots while the other set anticipates. With 10 shooters and
	/// amount 2, the sets are 0-1 and 4-5, then 2-3 and 6-7, and the bound Count - amount leaves
	/// 8-9 out.
	/// </summary>
	public IEnumerator CoreographyCoroutineFinalCryShoots(int amount)
	{
		coreographyRunning = true;
		while (coreographyRunning)
		{
			for (int i = 0; i < shooterList.Count - amount; i += amount * 2)
			{
				for (int j = 0; j < amount; j++)
				{
					shooterList[i + j].Anticipate();
				}
			}
			yield return new WaitForSeconds(3f);
			if (!coreographyRunning)
			{
				break;
			}
			for (int k = 0; k < shooterList.Count - amount; k += amount * 2)
			{
				for (int l = 0; l < amount; l++)
				{
					shooterList[k + l].Shoot();
				}
			}
			for (int m = amount; m < shooterList.Count - amount; m += amount * 2)
			{
				for (int n = 0; n < amount; n++)
				{
					shooterList[m + n].Anticipate();
				}
			}
			yield return new WaitForSeconds(3f);
			if (!coreographyRunning)
			{
				break;
			}
			for (int num = amount; num < shooterList.Count - amount; num += amount * 2)
			{
				for (int num2 = 0; num2 < amount; num2++)
				{
					shooterList[num + num2].Shoot();
				}
			}
		}
		// Clears whichever set was still anticipating when the stop was seen.
		RemoveAnticipations();
	}

	public void RemoveAnticipations()
	{
		for (int i = 0; i < shooterList.Count; i++)
		{
			shooterList[i].RemoveAnticipation();
		}
	}

	/// <summary>
	/// Alternates the two interleaved sets of groups one second apart using the three-argument
	/// Poke. A stop is seen after the first half-cycle wait or at the loop check.
	/// </summary>
	public IEnumerator CoreographyCoroutine3(int amount)
	{
		coreographyRunning = true;
		while (coreographyRunning)
		{
			int i;
			// Unlike the FinalCryShoots loops, a partial group at the end of the list is still
			// poked, stopping at the last shooter.
			for (i = 0; i < shooterList.Count; i += amount * 2)
			{
				for (int j = 0; j < amount && i + j < shooterList.Count; j++)
				{
					shooterList[i + j].Poke(0.25f, 7f, 1f);
				}
			}
			yield return new WaitForSeconds(1f);
			if (!coreographyRunning)
			{
				break;
			}
			i = amount;
			while (i < shooterList.Count)
			{
				for (int k = 0; k < amount && i + k < shooterList.Count; k++)
				{
					shooterList[i + k].Poke(0.25f, 7f, 1f);
				}
				i += amount * 2;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Pokes the even indices, then the odd ones 0.2 s later, and repeats. The starting delay
	/// passes before the flag is set.
	/// </summary>
	public IEnumerator CoreographyCoroutine2(float delay)
	{
		yield return new WaitForSeconds(delay);
		coreographyRunning = true;
		while (coreographyRunning)
		{
			for (int i = 0; i < shooterList.Count; i += 2)
			{
				shooterList[i].Poke(1f, 1f);
			}
			yield return new WaitForSeconds(0.2f);
			if (!coreographyRunning)
			{
				break;
			}
			for (int i = 1; i < shooterList.Count; i += 2)
			{
				shooterList[i].Poke(1f, 1f);
			}
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Each pass pokes from startPosition to the end and then wraps from 0 up to startPosition, one
	/// shooter per 0.05 s. The first leg has no flag check, so after a stop it finishes before the
	/// coroutine exits and clears anticipations.
	/// </summary>
	public IEnumerator CoreographyCoroutineFinalCry(int startPosition, float delay, float size)
	{
		yield return new WaitForSeconds(delay);
		coreographyRunning = true;
		while (coreographyRunning)
		{
			int i;
			for (i = startPosition; i < shooterList.Count; i++)
			{
				yield return new WaitForSeconds(0.05f);
				shooterList[i].Poke(size, 1f);
			}
			if (!coreographyRunning)
			{
				break;
			}
			for (i = 0; i < startPosition; i++)
			{
				yield return new WaitForSeconds(0.05f);
				if (!coreographyRunning)
				{
					break;
				}
				shooterList[i].Poke(size, 1f);
			}
		}
		RemoveAnticipations();
	}

	public void StopBladeCoreography()
	{
		coreographyRunning = false;
	}

	/// <summary>
	/// Runs a four-second cycle. The even indices anticipate and are poked 1 s later; after another
	/// second the odd indices do the same.
	/// </summary>
	public IEnumerator CoreographyCoroutine()
	{
		coreographyRunning = true;
		while (coreographyRunning)
		{
			for (int i = 0; i < shooterList.Count; i += 2)
			{
				shooterList[i].Anticipate();
			}
			yield return new WaitForSeconds(1f);
			for (int i = 0; i < shooterList.Count; i += 2)
			{
				shooterList[i].Poke(4.2f, 1f);
			}
			yield return new WaitForSeconds(1f);
			if (!coreographyRunning)
			{
				break;
			}
			for (int i = 1; i < shooterList.Count; i += 2)
			{
				shooterList[i].Anticipate();
			}
			yield return new WaitForSeconds(1f);
			for (int i = 1; i < shooterList.Count; i += 2)
			{
				shooterList[i].Poke(4.2f, 1f);
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Works like the two-argument PokeBladesIn, but the second argument goes to Poke in place of
	/// 1, and anticipation comes before amount in the parameter list.
	/// </summary>
	public void PokeBladesIn(Vector3 position, float anticipation, float amount)
	{
		bladesBuffer.Clear();
		bladesBuffer.AddRange(shooterList);
		BladeShooter.referenceX = position.x;
		bladesBuffer.Sort(bladesBuffer[0]);
		for (int i = 0; i < bladesBuffer.Count && (float)i < amount; i++)
		{
			bladesBuffer[i].Poke(4.2f, anticipation);
		}
	}
}
