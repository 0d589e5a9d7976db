/*
 * Asset that groups collectable items under one item and answers, from a SaveGame, how many were
 * collected and whether all were collected or delivered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "VanitasItem", menuName = "Saviorless/VanitasItem", order = 0)]
public class VanitasItem : IDScriptableObject
{
	public List<CollectableItem> dependantItems;
	public Sprite uiSprite;
	public Sprite worldSprite;
	public int dialoguePortraitIndex;
	public SceneSpawnPoint suicideSpawnPoint;
	public LocalizedString loc_description;
	public LocalizedString loc_name_desc;
	
	public int getCollectablesCount(SaveGame sg) {
		// Counts each dependant item present in collectedItems once.
		var collected = sg.collectedItems;
		int count = 0;
		for(int i = 0; i < dependantItems.Count; i++) {
			if (collected.Contains(dependantItems[i]))
				count++;
		}
		return count;
	}

	/// <summary>
	/// Walks the save's list, so results keep collection order and an item collected twice appears
	/// twice.
	/// </summary>
	public List<CollectableItem> getCollectedCollectables(SaveGame sg) {
		var collected = sg.collectedItems;
		var list = new List<CollectableItem>();
		for(int i = 0; i < collected.Count; i++) {
			if (dependantItems.Contains(collected[i]))
				list.Add(collected[i]);
		}
		return list;
	}

	public bool areAllCollectablesDone(SaveGame sg) {
		// An item with no dependants never counts as complete, rather than being done by default.
		if (dependantItems.Count <= 0) return false;
		// Each dependant item counts once, so duplicates cannot stand in for a missing one.
		return getCollectablesCount(sg) >= dependantItems.Count;
	}

	public bool areAllCollectablesDelivered(SaveGame sg) {
		if (dependantItems.Count <= 0) return false;
		var delivered = sg.deliveredPages;
		for(int i = 0; i < dependantItems.Count; i++) {
			if (!delivered.Contains(dependantItems[i])) {
				return false;
			}
		}
		return true;
	}
}
