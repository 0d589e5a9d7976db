using System;
using System.IO;
using UnityEngine;
using System.Collections;
using DV.Utils;
using DV.Events;
using UnityEngine.Playables;
using Steamworks;
using UnityEngine.Audio;
using UnityEngine.Localization;
using NaughtyAttributes;
using PixelCrushers.DialogueSystem;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;

/// <summary>
/// ScriptableObject singleton that owns the save slots in memory and on disk, and exposes item,
/// vanitas and conversation queries to dialogue Lua by method name.
/// </summary>
[CreateAssetMenu(fileName = "SaveGameManager", menuName = "Singletons/SaveGame Manager", order = 0)]
public class SaveGameManager : SingletonScriptableObject<SaveGameManager>
{
    /// <summary>
    /// The active slots
    /// </summary>
    public static int slotCount = 3;

    [NaughtyAttributes.Button(enabledMode: EButtonEnableMode.Playmode)]
    private void Refresh()
    {
        // Editor button to rebuild the id lookup after References was edited during play mode; a
        // later entry with the same Id overwrites an earlier one.
        ReferencesDict = new Dictionary<string, IDScriptableObject>();

        for (int i = 0; i < References.Count; i++)
        {
            ReferencesDict[References[i].Id] = References[i];
        }
    }
    [NaughtyAttributes.Button(enabledMode: EButtonEnableMode.Editor)]
    public static void ClearSavedGames()
    {
        // Deletes every .json file in the persistent data folder, not only slot files, for all
        // players and all save versions.
        DirectoryInfo directory = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] files = directory.GetFiles("*.json");
        foreach (FileInfo file in files)
        {
            file.Delete();
            Debug.Log("Deleted file: " + file.Name);
        }
    }

    [NaughtyAttributes.Button(enabledMode: EButtonEnableMode.Editor)]
    public static void ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Runs before the first scene loads so the singleton and its behaviour instance exist before
    /// any scene object asks for them.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void BeforeSceneLoad()
    {
        BuildInstance();
    }

    /// <summary>
    /// The default save game
    /// </summary>
    public SaveGame defaultSaveGame;

    /// <summary>
    /// The test save game
    /// </summary>
    public SaveGame testSaveGame;

    /// <summary>
    /// Where does the game start in a new save?
    /// </summary>
    public SceneSpawnPoint GameStartSpawnPoint;

    /// <summary>
    /// Where does the game start in demo mode?
    /// </summary>
    public SceneSpawnPoint DemoSpawnPoint;

    /// <summary>
    /// Should the test save game be loaded?
    /// </summary>
    public bool forceTestSaveGame;

    /// <summary>
    /// The mixer that holds all the in-game effects
    /// </summary>
    public AudioMixerGroup GameMixer;

    /// <summary>
    /// Sent when a world item was used
    /// </summary>
    public ScriptableObjectGameEvent UsedWorldItemEvent;

    /// <summary>
    /// Sent when a world item was picked up
    /// </summary>
    public ScriptableObjectGameEvent AddedWorldItemEvent;

    /// <summary>
    /// Sent when a collectable was picked up
    /// </summary>
    public ScriptableObjectGameEvent AddedCollectableItemEvent;

    /// <summary>
    /// Sent when a vanitas was acquired
    /// </summary>
    public ScriptableObjectGameEvent AddedVanitasItemEvent;

    /// <summary>
    /// Sent when a page is delivered
    /// </summary>
    public VoidGameEvent PagesDeliveredEvent;

    /// <summary>
    /// Sent when a chest is opened
    /// </summary>
    public VoidGameEvent OpenChestItemEvent;

    /// <summary>
    /// Sent when the player suicides for a vanitas
    /// </summary>
    public VoidGameEvent KillForVanitasEvent;

    /// <summary>
    /// Sent to request animations
    /// </summary>
    public StringGameEvent DialogueAnimation;

    /// <summary>
    /// All so far vanitas items in the game
    /// </summary>
    public List<VanitasItem> AllVanitas;

    /// <summary>
    /// Images for worldspace pictures for vanitas
    /// </summary>
    public List<Sprite> VanitasWorldSprites;

    /// <summary>
    /// Sprites for UI vanitas pictures
    /// </summary>
    public List<Sprite> VanitasUISprites;

    /// <summary>
    /// Debugs?
    /// </summary>
    public bool debug;

    /// <summary>
    /// Prefix of the save slot files
    /// </summary>
    private static string prefix = "save_slot_";

    /// <summary>
    /// The slots
    /// </summary>
    [NonSerialized]
    public SaveGame[] slots;

    /// <summary>
    /// The save game of the replay slot
    /// </summary>
    [NonSerialized]
    public SaveGame replaySlot;

    /// <summary>
    /// The last dialogue trigger
    /// </summary>
    [NonSerialized]
    public DialogueTrigger lastDialogueTrigger;

    /// <summary>
    /// The slot that is currently being played
    /// </summary>
    public int currentSlot;

    /// <summary>
    /// All so far referenced objects in the game
    /// </summary>
    public List<IDScriptableObject> References;

    /// <summary>
    /// Dictionary referencing the list
    /// </summary>
    [NonSerialized]
    public Dictionary<string, IDScriptableObject> ReferencesDict;

    /// <summary>
    /// Counts per conversation name how often ICT was called; cleared on every scene load, so
    /// counts only live within one scene.
    /// </summary>
    private Dictionary<string,int> conversationTimes = new Dictionary<string, int>();

    /// <summary>
    /// Gets a specific slot
    /// </summary>
    /// <param name="index">The slot</param>
    /// <returns>The save game</returns>
    public SaveGame getSlot(int index)
    {
        // A negative index is not caught here and throws; an index past the end returns null.
        if (index < slots.Length)
        {
            return this.slots[index];
        }
        else
        {
            return null;
        }
    }

    //reusable string for loading/saving, to avoid repetive string allocation
    private static StringBuilder stringBuilder;
    public SaveGame CurrentSave
    {
        get
        {
            // Slot -1 is the replay slot, kept apart from the numbered slots.
            if (currentSlot == -1)
            {
                return this.replaySlot;
            }
            else
            {
                return this.slots[currentSlot];
            }
        }
    }
    /// <summary>
    /// Stores the current save
    /// </summary>
    public void commitCurrentSave()
    {
        this.storeSlot(this.currentSlot);
    }
    /// <summary>
    /// Stores the current save without items
    /// </summary>
    public void commitCurrentSaveWithoutItems()
    {
        this.storeSlot(this.currentSlot, true);
    }
    /// <summary>
    /// Resets the current save to the initial state
    /// </summary>
    public void reloadCurrentSave()
    {
        // Rereads the slot from disk, discarding unsaved changes; with no file on disk it falls
        // back to a fresh copy of the default save.
        SaveGame newStore = loadSlot(currentSlot);
        if (currentSlot == -1)
        {
            replaySlot = newStore;
        }
        else
        {
            slots[currentSlot] = newStore;
        }
    }

    /// <summary>
    /// Marks all currently collected items as delivered
    /// </summary>
    public void DeliverAllPages()
    {
        List<CollectableItem> collected = CurrentSave.collectedItems;
        List<CollectableItem> delivered = CurrentSave.deliveredPages;

        for (int i = 0; i < collected.Count; i++)
        {
            // Contains keeps deliveredPages free of duplicates when this is called more than once.
            if (!delivered.Contains(collected[i]))
            {
                delivered.Add(collected[i]);
            }
        }

        PagesDeliveredEvent.Raise(BehaviourInstance, EventScope.Any, BehaviourInstance.gameObject);
    }

    /// <summary>
    /// Adds a world item to the collectibles
    /// </summary>
    /// <param name="item">The item</param>
    public void addWorldItem(WorldItem item)
    {
        this.CurrentSave.worldItems.Add(item);
        this.AddedWorldItemEvent.Raise(BehaviourInstance, EventScope.Any, item, BehaviourInstance.gameObject);
    }

    /// <summary>
    /// Adds a collectable to the collectible
    /// </summary>
    /// <param name="item">The item</param>
    public void addCollectableItem(CollectableItem item)
    {
        this.CurrentSave.collectedItems.Add(item);
        this.AddedCollectableItemEvent.Raise(BehaviourInstance, EventScope.Any, item, BehaviourInstance.gameObject);
    }

    /// <summary>
    /// Deletes a given slot from the disk
    /// </summary>
    /// <param name="slot">The slot</param>
    public void deleteSlot(int slot)
    {
        // Reloading after the delete leaves the slot as a fresh default save rather than null.
        deleteSaveFile(getSlotKey(slot));
        slots[slot] = this.loadSlot(slot);
    }

    /// <summary>
    /// Initializes all as usual and fills the dictionary with references registered in the save manager
    /// </summary>
    public override void BehaviourInstanceAwake()
    {
        base.BehaviourInstanceAwake();

        // Must be filled before slots load, as loading JSON may resolve ids through this
        // dictionary.
        ReferencesDict = new Dictionary<string, IDScriptableObject>();

        for (int i = 0; i < References.Count; i++)
        {
            ReferencesDict[References[i].Id] = References[i];
        }

        // Play always starts on slot 0 until another slot is chosen.
        currentSlot = 0;
        slots = new SaveGame[slotCount];
        ClearAndReloadAllSlots();
    }


    public void ClearAndReloadAllSlots()
    {
        for (int i = 0; i < slotCount; i++)
        {
            slots[i] = this.loadSlot(i);
        }
    }


    /// <summary>
    /// Increases the conversation times
    /// </summary>
    public void ICT()
    {
        // Uses the conversation of the last dialogue trigger, so lastDialogueTrigger must be set
        // before a script calls this.
        string convName = lastDialogueTrigger.trigger.conversation;
        if (!conversationTimes.ContainsKey(convName))
        {
            conversationTimes[convName] = 0;
        }
        conversationTimes[convName]++;
    }

    /// <summary>
    /// Gets the conversation times
    /// </summary>
    /// <returns></returns>
    public float GCT()
    {
        // Reading also creates a zero entry, so the first read returns 0 instead of throwing.
        string convName = lastDialogueTrigger.trigger.conversation;
        if (!conversationTimes.ContainsKey(convName))
        {
            conversationTimes[convName] = 0;
        }
        return conversationTimes[convName];
    }

    /// <summary>
    /// Clears the conversation
    /// </summary>
    /// <param name="scene"></param>
    /// <param name="mode"></param>
    public void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        conversationTimes.Clear();
    }
    /// <summary>
    /// Registers the dialogue functions
    /// </summary>
    public override void BehaviourInstanceOnEnable()
    {
        // Removing first keeps the handler from being added twice if enable runs again.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;


        for (int i = 0; i < register_methods.Length; i++)
        {
            // Each name must match a public method of this class exactly, as the method is looked
            // up by name through reflection.
            Lua.RegisterFunction(register_methods[i], this, typeof(SaveGameManager).GetMethod(register_methods[i]));
        }
    }

    public override void BehaviourInstanceOnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;

        for (int i = 0; i < register_methods.Length; i++)
        {
            Lua.UnregisterFunction(register_methods[i]);
        }
    }

    //Functions for dialogue
    private static string[] register_methods = new string[] {
        "HasWorldItem",
        "UseWorldItem",
        "HasCollectableItem",
        "Animate",
        "IsVanitasDone",
        "IsVanitasReady",
        "GetVanitasLeft",
        "GetVanitasName",
        "ArePagesDelivered",
        "DeliverAllPages",
        "OpenChest",
        "GetVanitasDescription",
        "GetVanitasPictureIndex",
        "GiveVanitas",
        "KillForVanitas",
        "ICT",
        "GCT"
    };

    /// <summary>
    /// Checks if the name of the item can be found
    /// </summary>
    /// <param name="name">And item name</param>
    /// <returns>True if such item exists</returns>
    public bool HasCollectableItem(string name)
    {
        SaveGame store = this.CurrentSave;
        // Matches on the asset name, so two items sharing a name count as one.
        for (int i = store.collectedItems.Count - 1; i >= 0; i--)
        {
            if (store.collectedItems[i].name == name)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Gets the current vanitas
    /// </summary>
    /// <returns></returns>
    public VanitasItem getCurrent()
    {
        // The current vanitas is picked by the active scene path; see getCurrentVanitas.
        return getCurrentVanitas(SceneManager.GetActiveScene().path);
    }
    /// <summary>
    /// Checks if the vanitas can be retrieved from the current room
    /// </summary>
    /// <returns>True if yes, false if not</returns>
    public bool IsVanitasReady()
    {
        // These dialogue queries throw if no vanitas has an item in the active scene, since
        // getCurrent then returns null.
        return this.getCurrent().areAllCollectablesDone(this.CurrentSave);
    }
    /// <summary>
    /// Checks if the player has delivered the pages for the current vanitas
    /// </summary>
    /// <returns>True if the pages have been delivered, false otherwise</returns>
    public bool ArePagesDelivered()
    {
        return this.getCurrent().areAllCollectablesDelivered(this.CurrentSave);
    }
    /// <summary>
    /// Checks if the vanitas has been already completed
    /// </summary>
    /// <returns>True if it's been acquired</returns>
    public bool IsVanitasDone()
    {
        return this.CurrentSave.vanitasItems.Contains(getCurrent());
    }

    /// <summary>
    /// Gets the number of items required to be acquired for the current vanitas
    /// </summary>
    /// <returns></returns>
    public int GetVanitasLeft()
    {
         VanitasItem current = this.getCurrent();
        // Example: 5 dependant items with 3 collected gives 2 left.
        return current.dependantItems.Count - current.getCollectablesCount(this.CurrentSave);
    }

    /// <summary>
    /// Gives the current vanitas
    /// </summary>
    public void GiveVanitas()
    {
        VanitasItem current = this.getCurrent();
        this.AddVanita(current, false);
    }

    /// <summary>
    /// Gives a specific vanita
    /// </summary>
    /// <param name="current">The vanita</param>
    /// <param name="commit">If the save should be committed after giving this vanita</param>
    public void AddVanita(VanitasItem current, bool commit)
    {
        // Adding the same vanitas twice neither duplicates it nor raises the event again.
        if (!CurrentSave.vanitasItems.Contains(current))
        {
            CurrentSave.vanitasItems.Add(current);
            // Raised 0.1 s later rather than at once.
            AddedVanitasItemEvent.RaiseDelayed(BehaviourInstance, EventScope.Any, current, 0.1f);
        }
        if (commit)
        {
            commitCurrentSave();
        }
    }

    /// <summary>
    /// Happens when a chest is interacted with
    /// </summary>
    public void OpenChest()
    {
        OpenChestItemEvent.Raise(BehaviourInstance, EventScope.Any, BehaviourInstance.gameObject);
    }

    /// <summary>
    /// Gives a specific vanitas
    /// </summary>
    /// <param name="index">The index of the vanita</param>
    public void GiveVanitasIndex(int index)
    {
        // Out of range indexes are ignored without error.
        if (index >= AllVanitas.Count || index < 0)
        {
            return;
        }

        VanitasItem current = this.AllVanitas[index];
        this.AddVanita(current, true);
    }
    /// <summary>
    /// Checks if the vanita has been acquired
    /// </summary>
    /// <param name="vanitas">The vanita</param>
    /// <returns>True if acquired</returns>
    public bool HasVanitas(VanitasItem vanitas)
    {
        return this.CurrentSave.vanitasItems.Contains(vanitas);
    }

    /// <summary>
    /// Checks if all vanitas items are gathered
    /// </summary>
    public bool HasAllVanitas
    {
        get
        {
            // Compares counts only, so it holds only while vanitasItems contains nothing outside
            // AllVanitas.
            return this.CurrentSave.vanitasItems.Count==this.AllVanitas.Count;
        }
    }
    /// <summary>
    /// Kills the player character for the current vanitas
    /// </summary>
    public void KillForVanitas()
    {
        VanitasItem current = this.getCurrent();

        // Both the next spawn and the saved spawn point are set before the commit so the respawn
        // and the saved game agree.
        CharacterActorSpawner.nextSpawnPoint = current.suicideSpawnPoint;
        CurrentSave.currentSpawnPoint = current.suicideSpawnPoint;
        commitCurrentSave();

        // Raised after a 0.1 s delay rather than in the same frame as the commit.
        KillForVanitasEvent.RaiseDelayed(BehaviourInstance, EventScope.Any, null, 0.1f);
    }

    /// <summary>
    /// The name of the current vanitas
    /// </summary>
    /// <returns></returns>
    public string GetVanitasName()
    {
        return getCurrent().loc_name_desc.GetLocalizedString();
    }

    /// <summary>
    /// The description of the current vanitas
    /// </summary>
    /// <returns></returns>
    public string GetVanitasDescription()
    {
        return getCurrent().loc_description.GetLocalizedString();
    }

    /// <summary>
    /// Gets the index of the current vanitas picture in dialogue scene
    /// </summary>
    /// <returns></returns>
    public int GetVanitasPictureIndex()
    {
        return getCurrent().dialoguePortraitIndex;
    }

    /// <summary>
    /// Animate the player character
    /// </summary>
    /// <param name="characterAction"></param>
    public void Animate(string characterAction)
    {
        DialogueAnimation.Raise(BehaviourInstance, EventScope.Any, characterAction, BehaviourInstance.gameObject);
    }

    /// <summary>
    /// Checks if a named world item exist in the current save
    /// </summary>
    /// <param name="name">The name of the item</param>
    /// <returns>If such an item can be found</returns>
    public bool HasWorldItem(string name)
    {
        SaveGame store = this.CurrentSave;
        for (int i = store.worldItems.Count - 1; i >= 0; i--)
        {
            if (store.worldItems[i].name == name)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Finds the current vanitas to complete
    /// </summary>
    /// <param name="scenePath">The active scene</param>
    /// <returns>Vanitas item</returns>
    public VanitasItem getCurrentVanitas(string scenePath)
    {
        VanitasItem current = null;

        // The first vanitas in list order with any item in this scene wins; null when none
        // matches.
        for (int i = 0; i < AllVanitas.Count; i++)
        {
            VanitasItem item = AllVanitas[i];

            for (int c = 0; c < item.dependantItems.Count; c++)
            {
                if (item.dependantItems[c] != null && item.dependantItems[c].belongsToScene(scenePath))
                {
                    current = item;
                    break;
                }
            }

            if (current != null)
            {
                break;
            }
        }

        return current;
    }

    /// <summary>
    /// Uses up a named world item, invoking callbacks
    /// </summary>
    /// <param name="name">The name</param>
    public void UseWorldItem(string name)
    {
        SaveGame store = this.CurrentSave;
        // Removes only one matching item, searching from the end.
        for (int i = store.worldItems.Count - 1; i >= 0; i--)
        {
            if (store.worldItems[i].name == name)
            {
                WorldItem item = store.worldItems[i];
                store.worldItems.RemoveAt(i);
                // The event is sent from the dialogue trigger when one exists so listeners scoped
                // to it get it; otherwise from the manager.
                if (lastDialogueTrigger == null)
                {
                    UsedWorldItemEvent.Raise(BehaviourInstance, EventScope.Any, item, BehaviourInstance.gameObject);
                }
                else
                {
                    UsedWorldItemEvent.Raise(lastDialogueTrigger, EventScope.Any, item, lastDialogueTrigger.gameObject);
                }
                break;
            }
        }
    }

    /// <summary>
    /// The coroutine currently writing a save game
    /// </summary>
    public static Coroutine saveGameCoroutine = null;

    /// <summary>
    /// Gets the slot key
    /// </summary>
    /// <param name="index">The index of the slot</param>
    /// <returns>The slot key</returns>
    private static string getSlotKey(int index)
    {
        // Files are keyed per Steam user, or "default" without Steam, plus slot index and save
        // version. Example: "default_save_slot_2_v" followed by SaveGame.version; raising the
        // version makes older files unreadable by name.
        string playerId = "default";
        if (SteamManager.Initialized)
        {
            playerId = SteamUser.GetSteamID().ToString();
        }
        // Reuses one static builder; getFilePath relies on it already existing, so getSlotKey must
        // run first.
        if (stringBuilder == null)
            stringBuilder = new StringBuilder();
        else
            stringBuilder.Clear();
        stringBuilder.Append(playerId);
        stringBuilder.Append('_');
        stringBuilder.Append(prefix);
        stringBuilder.Append(index);
        stringBuilder.Append("_v");
        stringBuilder.Append(SaveGame.version);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Should be shown that a level selection happens
    /// </summary>
    /// <param name="point">The starting spawnpoint for building prefabs</param>
    /// <returns>If the level selection should be shown, false if it can be skipped</returns>
    public bool showLevelSelection(SceneSpawnPoint point)
    {
        if(point == null)
        {
            return false;
        }
        return false;
    }

    /// <summary>
    /// Store a slot
    /// </summary>
    /// <param name="index">The slot</param>
    private void storeSlot(int index, bool excludeItems = false)
    {
        SaveGame store = null;
        // Index -1 stores the replay slot; its file key is built with -1 like any other slot.
        if (index == -1)
        {
            store = this.replaySlot;
        }
        else
        {
            store = this.slots[index];
        }
        // Achievements are updated from the save before it is serialized.
        AchievementsManager.Instance.FindActivityUpdates(store);
        string newStore = store.saveToJSON(excludeItems);
        if (debug)
        {
            Debug.Log("Stored on " + index + ": \n" + store);
        }
        // Each write chains on the previous coroutine so writes to disk happen in call order and a
        // later save cannot be overwritten by an older one.
        Coroutine prev = SaveGameManager.saveGameCoroutine;
        SaveGameManager.saveGameCoroutine = SaveGameManager.BehaviourInstance.StartCoroutine(SaveGameManager.storeSaveFile(getSlotKey(index), newStore, prev));
    }

    /// <summary>
    /// True for any version string containing the letter d in either case.
    /// </summary>
    public bool isDemo { get { return Application.version.ToLower().Contains("d"); } }
    /// <summary>
    /// Loads the slot
    /// </summary>
    /// <param name="index">The slot</param>
    /// <returns>A save game</returns>
    private SaveGame loadSlot(int index)
    {
        // The test save replaces every slot and ignores disk entirely.
        if (this.forceTestSaveGame)
        {
            return Instantiate<SaveGame>(this.testSaveGame);
        }

        // Starts from a copy of the default save so loaded JSON only overrides what it contains
        // and the asset itself is never changed.
        SaveGame store = Instantiate<SaveGame>(this.defaultSaveGame);

        var s = readSaveFile(getSlotKey(index), null);

        // A missing or empty file means a new save; only then is the Steam player id stamped on
        // it.
        if (string.IsNullOrEmpty(s))
        {
            if (SteamManager.Initialized)
            {
                store.playerID = SteamUser.GetSteamID().ToString();
            }
        }
        else
        {

            store.loadFromJSON(s);
        }

        if (debug)
        {
            Debug.Log("Loaded from " + index + ": \n" + store);
        }

        return store;
    }

    #region File IO
    /// <summary>
    /// Shares the static builder, so the fileId passed in must be a string already built, not the
    /// builder's content.
    /// </summary>
    private static string getFilePath(string fileId)
    {
        stringBuilder.Clear();
        stringBuilder.Append(fileId);
        stringBuilder.Append(".json");
        return System.IO.Path.Combine(Application.persistentDataPath, stringBuilder.ToString());
    }

    /// <summary>
    /// Loads a save file
    /// </summary>
    /// <param name="fileId">save game id</param>
    /// <param name="defaultValue">The default value</param>
    /// <returns>The loaded save data</returns>
    private static string readSaveFile(string fileId, string defaultValue)
    {
        var filePath = getFilePath(fileId);
        string result = defaultValue;
        // A missing file returns the given default without touching the disk.
        if (!File.Exists(filePath))
        {
            return defaultValue;
        }

        using (var reader = new StreamReader(filePath))
        {
            result = reader.ReadToEnd();
        }

        return result;

    }

    /// <summary>
    /// Deletes a save file from disk
    /// </summary>
    /// <param name="fileId"></param>
    private static void deleteSaveFile(string fileId)
    {
        var filePath = getFilePath(fileId);
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

    }

    /// <summary>
    /// Iteration count
    /// </summary>
    private static int CoroutineIndex = 0;

    /// <summary>
    /// Executes the storage coroutine
    /// </summary>
    /// <param name="fileId">The file key</param>
    /// <param name="fileContent">The file content</param>
    /// <param name="previousCoroutine">An optional previous coroutine that should be awaited before the execution of this coroutine</param>
    /// <returns></returns>
    private static IEnumerator storeSaveFile(string fileId, string fileContent, Coroutine previousCoroutine)
    {
        // Each write takes a ticket; only the newest one clears saveGameCoroutine, so an older
        // write finishing does not drop the handle to a newer one.
        CoroutineIndex++;
        var index = CoroutineIndex;
        if (previousCoroutine != null)
        {
            // Waits for the previous write to end before starting this one.
            yield return previousCoroutine;
        }
        yield return taskAsCoroutine(writeToDisk(fileId, fileContent));
        if (CoroutineIndex == index)
        {
            saveGameCoroutine = null;
        }
    }

    /// <summary>
    /// Writes a file to disk
    /// </summary>
    /// <param name="fileId">The file id</param>
    /// <param name="fileContent">The file content</param>
    /// <returns>Async</returns>
    private static async Task writeToDisk(string fileId, string fileContent)
    {
        string filePath = getFilePath(fileId);

        if (SingletonScriptableObject<SaveGameManager>.Instance.debug)
        {
            Debug.Log("Writing file to: " + filePath);
        }
        // CreateText truncates an existing file, so a write that fails partway leaves an
        // incomplete file.
        using (var outputFile = File.CreateText(filePath))
        {
            await outputFile.WriteAsync(fileContent);
        }
        if (SingletonScriptableObject<SaveGameManager>.Instance.debug)
        {
            Debug.Log("Done writing file ...");
        }
    }

    /// <summary>
    /// Executes a task as a coroutine
    /// </summary>
    /// <param name="task">The task</param>
    /// <returns>Coroutine that awaits the task</returns>
    public static IEnumerator taskAsCoroutine(Task task)
    {
        // Polls once per frame; a faulted task also counts as completed and its exception is not
        // rethrown here.
        while (!task.IsCompleted)
        {
            yield return null;
        }
    }
    #endregion
}
