/*
 * Keeps the game's achievement list in step with Steam user stats. When Steam is up, OnEnable
 * registers three Steamworks callbacks for this app. Each frame, Update asks Steam once for the
 * current stats. Pending unlocks wait until a successful stats-received callback marks the data
 * valid; the received handler also copies each achievement's state, name and description from
 * Steam into AchievementsManager. After that, queued unlocks from AchievementsManager are set on
 * Steam, and a store rejected with InvalidParam replays the received handler to resync.
 */
using DV.Utils;
using Steamworks;
using UnityEngine;

public class SteamIntegration : MonoBehaviour
{
	/// <summary>
	/// The callback objects are kept in fields so the registrations stay referenced for as long as
	/// the component lives.
	/// </summary>
	protected Callback<UserStatsReceived_t> steamworksUserStatsReceived;

	protected Callback<UserStatsStored_t> steamworksUserStatsStored;

	protected Callback<UserAchievementStored_t> steamworksUserAchievementStored;

	private CGameID steamworksGameID;

	/// <summary>
	/// Becomes true only when RequestCurrentStats reports success; while false, every frame tries
	/// the request again.
	/// </summary>
	private bool steamworksRequestedStats;

	/// <summary>
	/// Set only by an OK stats-received callback for this app, and it gates all unlocking, so
	/// pending achievements stay queued until Steam data has loaded.
	/// </summary>
	private bool steamworksStatsValid;

	protected void OnEnable()
	{
		if (SteamManager.Initialized)
		{
			Debug.Log("[Steamworks.NET] Integration Initialized.");
			// The app's game ID is kept so each handler can ignore callbacks that belong to
			// another game.
			steamworksGameID = new CGameID(SteamUtils.GetAppID());
			steamworksUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnSteamworksUserStatsReceived);
			steamworksUserStatsStored = Callback<UserStatsStored_t>.Create(OnSteamworksUserStatsStored);
			steamworksUserAchievementStored = Callback<UserAchievementStored_t>.Create(OnSteamworksAchievementStored);
			// Both flags are reset, so a disable and re-enable requests the stats again before any
			// unlocks are sent.
			steamworksRequestedStats = false;
			steamworksStatsValid = false;
		}
		else
		{
			Debug.Log("[Steamworks.NET] Integration NOT initialized.");
		}
	}

	private void Start()
	{
		if (SteamManager.Initialized)
		{
			Debug.Log(SteamFriends.GetPersonaName());
		}
	}

	private void OnSteamworksUserStatsReceived(UserStatsReceived_t pCallback)
	{
		// Callbacks for another game ID, or arriving while Steam is down, are dropped without
		// changing state.
		if (!SteamManager.Initialized || (ulong)steamworksGameID != pCallback.m_nGameID)
		{
			return;
		}
		if (EResult.k_EResultOK == pCallback.m_eResult)
		{
			Debug.Log("Steamworks received stats and achievements from Steam Server\n");
			steamworksStatsValid = true;
			{
				// The out argument writes Steam's achieved flag straight into the shared entry, so
				// AchievementsManager sees it at once. When the lookup fails, the name and
				// description keep their previous values.
				foreach (AchievementsManager.Achievement allAchievement in AchievementsManager.Instance.AllAchievements)
				{
					if (SteamUserStats.GetAchievement(allAchievement.achievementID.ToString(), out allAchievement.achieved))
					{
						allAchievement.name = SteamUserStats.GetAchievementDisplayAttribute(allAchievement.achievementID.ToString(), "name");
						allAchievement.description = SteamUserStats.GetAchievementDisplayAttribute(allAchievement.achievementID.ToString(), "desc");
					}
					else
					{
						Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + allAchievement.achievementID.ToString() + "\nIs it registered in the Steam Partner site?");
					}
				}
				return;
			}
		}
		// Reached for every non-OK result; the stats stay invalid, so unlocks keep waiting.
		Debug.Log("Steamworks Request Stats failed, " + pCallback.m_eResult);
	}

	private void OnSteamworksUserStatsStored(UserStatsStored_t pCallback)
	{
		if ((ulong)steamworksGameID == pCallback.m_nGameID)
		{
			if (EResult.k_EResultOK == pCallback.m_eResult)
			{
				Debug.Log("Steamworks Store Stats success");
				return;
			}
			if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
			{
				Debug.Log("Steamworks Store Stats some failed to validate");
				// A synthetic OK result for this game ID passes the handler's filters and re-reads
				// every achievement from Steam.
				UserStatsReceived_t receivedCallback = default(UserStatsReceived_t);
				receivedCallback.m_eResult = EResult.k_EResultOK;
				receivedCallback.m_nGameID = (ulong)steamworksGameID;
				OnSteamworksUserStatsReceived(receivedCallback);
			}
			else
			{
				Debug.Log("Steamworks Store Stats failed, " + pCallback.m_eResult);
			}
		}
	}

	private void OnSteamworksAchievementStored(UserAchievementStored_t pCallback)
	{
		if ((ulong)steamworksGameID == pCallback.m_nGameID)
		{
			// A max progress of zero marks a full unlock; any other value is a progress
			// notification carrying current and maximum values.
			if (0 == pCallback.m_nMaxProgress)
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}

	private void SteamworksUnlockAchievement(AchievementsManager.Achievement ach)
	{
		// The entry is marked achieved locally first, so a duplicate ID later in the queue is
		// skipped by the check loop.
		ach.achieved = true;
		Debug.Log("Unlocking on Steamworks: " + ach.achievementID);
		SteamUserStats.SetAchievement(ach.achievementID.ToString());
	}

	private void SteamworksInitialize()
	{
		if (SteamManager.Initialized)
		{
			steamworksGameID = new CGameID(SteamUtils.GetAppID());
			steamworksUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnSteamworksUserStatsReceived);
			steamworksUserStatsStored = Callback<UserStatsStored_t>.Create(OnSteamworksUserStatsStored);
			steamworksUserAchievementStored = Callback<UserAchievementStored_t>.Create(OnSteamworksAchievementStored);
			steamworksRequestedStats = false;
			steamworksStatsValid = false;
		}
	}

	private void SteamworksCheckAchievements()
	{
		if (!SteamManager.Initialized)
		{
			return;
		}
		if (!steamworksRequestedStats)
		{
			if (!SteamManager.Initialized)
			{
				steamworksRequestedStats = true;
				return;
			}
			bool requested = SteamUserStats.RequestCurrentStats();
			// A false result leaves the flag unset, so the request is retried on the next frame.
			steamworksRequestedStats = requested;
		}
		if (!steamworksStatsValid)
		{
			return;
		}
		// The queue is drained completely; IDs that match no entry, or only entries already
		// achieved, are discarded without any Steam call.
		while (AchievementsManager.Instance.pendingAchievements.Count > 0)
		{
			AchievementsManager.AchievementEnum achievementEnum = AchievementsManager.Instance.pendingAchievements.Dequeue();
			for (int i = 0; i < AchievementsManager.Instance.AllAchievements.Count; i++)
			{
				if (AchievementsManager.Instance.AllAchievements[i].achievementID == achievementEnum && !AchievementsManager.Instance.AllAchievements[i].achieved)
				{
					SteamworksUnlockAchievement(AchievementsManager.Instance.AllAchievements[i]);
				}
			}
		}
	}

	protected void Update()
	{
		SteamworksCheckAchievements();
	}
}
