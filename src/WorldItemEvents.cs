/*
 * Fires UnityEvents when a given world item is used or added, as reported through two shared game
 * events. Uses count down and fire only on reaching zero. When a source filter is set, only uses
 * sent by the filter object or one of its descendants count.
 */
using UnityEngine;
using UnityEngine.Events;
using DV.Events;

public class WorldItemEvents : MonoBehaviour
{
	public WorldItem item;
	public GameObject sourceFilter;
	public InteractableDialogue disableOnUse;

	public int useTimesLeft = 1;

	public UnityEvent OnUsed;
	public UnityEvent OnAdded;

	public ScriptableObjectGameEvent itemUsedEvent;
	public ScriptableObjectGameEvent itemAddedEvent;

	private void Awake()
	{
		itemUsedEvent.AddListener(gameObject, OnItemUsed);
		itemAddedEvent.AddListener(gameObject, OnItemAdded);
	}

	bool OnItemUsed(Context ctx, ScriptableObject so)
	{
		if ((so as WorldItem) == item)
		{
			if (sourceFilter == null || isFromSource(ctx.sender.gameObject)) 
			{
				useTimesLeft--;
				// Only the step that lands exactly on zero fires. Starting at 2, the second use
				// fires, and later uses go negative without firing again.
				if (useTimesLeft == 0)
				{
					OnUsed.Invoke();

					if (disableOnUse != null)
					{
						disableOnUse.DisableDialogInteractions();
					}
				}
			}
		}

		return false;
	}

	

	bool isFromSource(GameObject go)
	{
		if (sourceFilter == null)
			return false;

		for (Transform t = go.transform; t != null; t = t.parent)
		{
			if (t == sourceFilter.transform)
				return true;
		}

		return false;
	}

	bool OnItemAdded(Context ctx, ScriptableObject so)
	{
		if ((so as WorldItem) == item)
		{
			OnAdded.Invoke();
		}

		return false;
	}
}
