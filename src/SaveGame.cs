/*
 * Holds one save slot: the spawn point, the item lists and a player ID, all as ScriptableObject
 * references. To save, saveToJSON turns each reference into its Id inside a SaveGameStored. To
 * load, loadFromJSON clears the slot and rebuilds it by looking each Id up in SaveGameManager's
 * ReferencesDict. A child slot is made by copying a save through this JSON round trip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Components;
using DV.Utils;
using FMODUnity;

[CreateAssetMenu(fileName = "SaveGame", menuName = "SaveGame", order = 0)]
public class SaveGame : ScriptableObject
{

	public static string version = "0.25.0";

	public SceneSpawnPoint currentSpawnPoint;

	public List<WorldItem> worldItems;
	public List<CollectableItem> collectedItems;
    public List<CollectableItem> deliveredPages;
    public List<VanitasItem> vanitasItems;

    public string playerID = "default";
    /// <summary>
    /// Values of 0 and above mark this save as a copy tied to that slot index, and -1 means it is
    /// not one.
    /// </summary>
    public int childOf = -1;

    public int getVanitasProgress()
    {
        // Counts against 5 items and rounds down, without clamping. For example, 3 items give 60.
        return Mathf.FloorToInt((vanitasItems.Count / 5.0f) * 100);
    }

    public int getPagesProgress()
    {
        // Counts against 25 pages and rounds down. For example, 7 pages give 28.
        return Mathf.FloorToInt((collectedItems.Count / 25.0f) * 100);
    }

    public string getName(string NewSaveName)
    {
        if (isValid()) {
			// A slot with a spawn point is shown as the localized spawn name followed by that
			// point's progress percentage. A slot without one gets the caller's placeholder.
			return currentSpawnPoint.PointName.text.GetLocalizedString() + " " + currentSpawnPoint.getProgress() + "%";
		} 
		
        return NewSaveName;

	}

	public bool isChild()
	{
		return childOf >= 0;
	}

	public SaveGame getChild(SceneSpawnPoint spawnPoint, int slotIndex)
	{
		// Starts from a copy of the manager's default asset so the lists exist for loadFromJSON to
		// clear. The JSON copy leaves out world items, and the new spawn point and parent index
		// then replace the copied ones.
		SaveGame new_sg = Instantiate((SaveGame)SingletonScriptableObject<SaveGameManager>.Instance.defaultSaveGame);
		new_sg.loadFromJSON(saveToJSON(true));
		new_sg.currentSpawnPoint = spawnPoint;
		new_sg.childOf = slotIndex;
		return new_sg;
	}

	public bool isValid()
	{
		return currentSpawnPoint != null;
	}

	public override string ToString()
	{
		string ret = "---------\n";

		ret += "Player ID: " + playerID + "\n";
		ret += "Spawn Point: " + currentSpawnPoint + "\n";

		ret += "Collected Items (" + collectedItems.Count + "):\n";
		for (int i = 0; i < collectedItems.Count; i++)
		{
			ret += "--> " + collectedItems[i].name + "\n";
		}

		ret += "World Items (" + worldItems.Count + "):\n";
		for (int i = 0; i < worldItems.Count; i++)
		{
			ret += "--> " + worldItems[i].name + "\n";
		}

        ret += "Vanitas Items (" + vanitasItems.Count + "):\n";
        for (int i = 0; i < vanitasItems.Count; i++)
        {
            ret += "--> " + vanitasItems[i].name + "\n";
        }

        ret += "Delivered Pages (" + deliveredPages.Count + "):\n";
        for (int i = 0; i < deliveredPages.Count; i++)
        {
            ret += "--> " + deliveredPages[i].name + "\n";
        }

        return ret;
	}

	public void loadFromJSON(string json)
	{
		// Everything is reset first, so data from an earlier load never mixes with the new one.
		currentSpawnPoint = null;
		collectedItems.Clear();
		worldItems.Clear();
		vanitasItems.Clear();
		deliveredPages.Clear();

		SaveGameStored new_save = JsonUtility.FromJson<SaveGameStored>(json);

		// An empty Id, which saveToJSON writes when there is no spawn point, leaves the spawn
		// point null.
		if (!string.IsNullOrEmpty(new_save.currentSpawnPoint))
            currentSpawnPoint = (SceneSpawnPoint)get(new_save.currentSpawnPoint);

		playerID = new_save.playerID;

        for (int i = 0; i < new_save.collectedItems.Count; i++)
        {
            
			collectedItems.Add((CollectableItem)get(new_save.collectedItems[i]));
		}

		for (int i = 0; i < new_save.worldItems.Count; i++)
		{
			worldItems.Add((WorldItem)get(new_save.worldItems[i]));
		}

        for (int i = 0; i < new_save.vanitasItems.Count; i++)
        {
            vanitasItems.Add((VanitasItem)get(new_save.vanitasItems[i]));
        }

        for (int i = 0; i < new_save.deliveredPages.Count; i++)
        {
            deliveredPages.Add((CollectableItem)get(new_save.deliveredPages[i]));
        }

        childOf = new_save.childOf;

    }

    private IDScriptableObject get(string id) {
		// Each stored Id must be a key in the manager's reference table. The result is cast to the
		// list's item type by the caller.
		return SingletonScriptableObject<SaveGameManager>.Instance.ReferencesDict[id];
    }

	public string saveToJSON(bool excludeItems)
	{

		SaveGameStored new_save = new SaveGameStored();

		new_save.collectedItems = new List<string>();
		new_save.worldItems = new List<string>();
		new_save.vanitasItems = new List<string>();
		new_save.deliveredPages = new List<string>();


		if (currentSpawnPoint == null)
		{
			new_save.currentSpawnPoint = "";
		} else
		{
			new_save.currentSpawnPoint = currentSpawnPoint.Id;
		}

		new_save.playerID = playerID;

		for (int i = 0; i < collectedItems.Count; i++)
			new_save.collectedItems.Add(collectedItems[i].Id);

		// excludeItems leaves out only the world items. Collected items, vanitas items and
		// delivered pages are always written.
		if (!excludeItems)
			for (int i = 0; i < worldItems.Count; i++)
				new_save.worldItems.Add(worldItems[i].Id);

		for (int i = 0; i < vanitasItems.Count; i++)
            new_save.vanitasItems.Add(vanitasItems[i].Id);

        for (int i = 0; i < deliveredPages.Count; i++)
            new_save.deliveredPages.Add(deliveredPages[i].Id);

        new_save.childOf = childOf;

        return JsonUtility.ToJson(new_save);
	}


    /// <summary>
    /// Stores only Id strings and plain values, so the save is turned into JSON by Unity's
    /// JsonUtility.
    /// </summary>
    [System.Serializable]
    public class SaveGameStored
	{
		public string playerID;
		public string currentSpawnPoint;
		public List<string> collectedItems;
		public List<string> worldItems;
		public List<string> vanitasItems;
		public List<string> deliveredPages;
		public int childOf;

	}
}
