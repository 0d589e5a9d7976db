/*
 * Tracks achievement unlocks and the progress of activities made of nested tasks, in a
 * ScriptableObject singleton that is built before the first scene loads. UnlockAchievement only
 * queues an ID. FindActivityUpdates checks every activity's task tree against a SaveGame, moves
 * states forward, queues the resulting start and completion updates, then writes all states to
 * PlayerPrefs as JSON. On each instance update, and only when the store is PlayStation5, both
 * queues are drained: matching achievements are marked achieved and task updates are logged. On
 * enable, every state is first reset to UNAVAILABLE and each task is linked to its activity, and
 * only then are the saved states loaded over them.
 */
using System;
using System.Collections.Generic;
using DV.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "AchievementsManager", menuName = "Singletons/Achievements Manager", order = 0)]
public class AchievementsManager : SingletonScriptableObject<AchievementsManager>
{
    /// <summary>
    /// Runs before any scene loads, so the singleton exists before scene objects call
    /// UnlockAchievement or FindActivityUpdates.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void BeforeSceneLoad()
    {
        BuildInstance();
    }

    /// <summary>
    /// The attribute refers to ClearActivities, which only deletes the stored activity states from
    /// PlayerPrefs and leaves the in-memory states untouched.
    /// </summary>
    [ButtonAttribute(typeof(AchievementsManager), nameof(ClearActivities), "")]
    public List<Achievement> AllAchievements;

    /// <summary>
    /// Filled by UnlockAchievement and drained only on the PlayStation5 branch of
    /// BehaviourInstanceUpdate; with any other store the IDs stay queued and the queue keeps
    /// growing.
    /// </summary>
    public Queue<AchievementEnum> pendingAchievements = new Queue<AchievementEnum>();

    /// <summary>
    /// Empties the whole queue in one call and compares each ID with every entry of
    /// AllAchievements. Every unachieved entry with that ID is unlocked, entries already achieved
    /// are skipped, and an ID with no match is dequeued with no effect.
    /// </summary>
    private void PlayStationCheckTrophies()
    {
        while (pendingAchievements.Count > 0)
        {
            AchievementEnum ach = pendingAchievements.Dequeue();
            for (int i = 0; i < AllAchievements.Count; i++)
            {
                if (AllAchievements[i].achievementID == ach && !AllAchievements[i].achieved)
                {
                    PlayStationUnlockTrophy(AllAchievements[i]);
                }
            }
        }
    }

    /// <summary>
    /// Sets the flag on the in-memory entry, which is what stops a repeated ID from unlocking it
    /// again; apart from that it only logs.
    /// </summary>
    private void PlayStationUnlockTrophy(Achievement ach)
    {
        ach.achieved = true;
        Debug.Log("Unlocking on PlayStation: " + ach.achievementID.ToString());
    }

    /// <summary>
    /// Does no duplicate check; the same ID queued twice unlocks at most once, because the achieved
    /// flag is checked when the queue is drained.
    /// </summary>
    public void UnlockAchievement(AchievementEnum achievementEnum)
    {
        Debug.Log("Enqueued Achievement: " + achievementEnum.ToString());
        pendingAchievements.Enqueue(achievementEnum);
    }

    public List<Activity> AllActivities;

    /// <summary>
    /// Filled by FindActivityUpdates one activity at a time, each batch already sorted, so the log
    /// follows start and completion order within an activity.
    /// </summary>
    public Queue<TaskUpdate> pendingTaskUpdates = new Queue<TaskUpdate>();

    private void PlayStationCheckActivities()
    {
        while (pendingTaskUpdates.Count > 0)
        {
            TaskUpdate update = pendingTaskUpdates.Dequeue();
            PlayStationTaskUpdated(update);
        }
    }

    /// <summary>
    /// Only the reference that matches type is read: update.task for TASK and update.activity for
    /// ACTIVITY. FindActivityUpdates leaves the other reference unset.
    /// </summary>
    private void PlayStationTaskUpdated(TaskUpdate update)
    {
        switch (update.action)
        {
            case TaskAction.STARTED:
                switch (update.type)
                {
                    case UpdateType.TASK:
                        Debug.Log($"Task Started: {update.task.name} ({update.task.taskId})");
                        break;
                    case UpdateType.ACTIVITY:
                        Debug.Log($"Acitivity Started: {update.activity.name} ({update.activity.activityId})");
                        break;
                }
                break;
            case TaskAction.COMPLETED:
                switch (update.type)
                {
                    case UpdateType.TASK:
                        Debug.Log($"Task Completed: {update.task.name} ({update.task.taskId})");
                        break;
                    case UpdateType.ACTIVITY:
                        Debug.Log($"Acitivity Completed: {update.activity.name} ({update.activity.activityId})");
                        break;
                }
                break;
        }
    }

    #region Trophies
    [Serializable]
    public enum AchievementEnum
    {
        ACHIEVEMENT_FLOWER,
        ACHIEVEMENT_WORM,
        ACHIEVEMENT_SHELL,
        ACHIEVEMENT_EGG,
        ACHIEVEMENT_JELLYFISH,
        ACHIEVEMENT_REDBOSS,
        ACHIEVEMENT_MIRROR,
        ACHIEVEMENT_CANDLE,
        ACHIEVEMENT_NENTO,
        ACHIEVEMENT_BELL,
        ACHIEVEMENT_FALL,
        ACHIEVEMENT_RAISE,
        ACHIEVEMENT_PLAT,
        ACHIEVEMENT_HERON,
        ACHIEVEMENT_FKILL,
        ACHIEVEMENT_DREAM1,
        ACHIEVEMENT_RAY,
        ACHIEVEMENT_RKILL,
        ACHIEVEMENT_DREAM2,
        ACHIEVEMENT_ISMIS,
        ACHIEVEMENT_SAVIOR,
        ACHIEVEMENT_FMAR,
        ACHIEVEMENT_CHASE1,
        ACHIEVEMENT_CHASE2,
        ACHIEVEMENT_PMARM,
        ACHIEVEMENT_AWAKE,
        ACHIEVEMENT_SWITCH,
        ERROR_TEST,
    }

    [Serializable]
    public enum TrophyTypeEnum
    {
        TROPHY_BRONZE,
        TROPHY_SILVER,
        TROPHY_GOLD,
        TROPHY_PLAT
    }

    [Serializable]
    public class Achievement
    {
        public string name;

        public string description;

        public AchievementEnum achievementID;
        public TrophyTypeEnum trophy;
        public int points;
        public bool achieved;

        public Achievement(AchievementEnum id)
        {
            achievementID = id;
            name = "";
            description = "";
            achieved = false;
            points = 0;
        }
    }

    #endregion

    #region Activities
    [Serializable]
    public enum TaskAction
    {
        STARTED,
        COMPLETED
    }

    public enum UpdateType
    {
        TASK,
        ACTIVITY
    }

    /// <summary>
    /// Describes one state change of either a task or an activity, chosen by type. Priority is the
    /// nesting depth: 0 for an activity, 1 for its top-level tasks, and one more for each subtask
    /// level.
    /// </summary>
    public struct TaskUpdate
    {
        public Task task;
        public Activity activity;
        public TaskAction action;
        public UpdateType type;
        public int priority;

        /// <summary>
        /// Puts every STARTED update before every COMPLETED one. Starts go by ascending priority
        /// and completions by descending priority. For example, an activity start (0) comes before
        /// its task start (1), and a depth-2 task completion comes before a depth-1 completion,
        /// with the activity completion (0) last. Ties return 0, and List.Sort is not stable, so
        /// equal entries may appear in any order.
        /// </summary>
        public static int Comparer(TaskUpdate x, TaskUpdate y)
        {
            if (x.action == TaskAction.STARTED && y.action == TaskAction.COMPLETED)
            {
                return -1;
            }
            if (x.action == TaskAction.COMPLETED && y.action == TaskAction.STARTED)
            {
                return 1;
            }
            if (x.action == TaskAction.STARTED)
            {
                // start updates are sorted starting with the parents
                return x.priority.CompareTo(y.priority);
            }
            else
            {
                // end updates are sorted starting with the leaves
                return y.priority.CompareTo(x.priority);
            }
        }
    }

    /// <summary>
    /// States only move forward, and a task or activity advances at most one step per
    /// FindActivityUpdates call. So a task whose end condition already holds when it starts
    /// completes only on a later call.
    /// </summary>
    [Serializable]
    public enum TaskState
    {
        UNAVAILABLE,
        ONGOING,
        COMPLETED
    }

    /// <summary>
    /// Saved states are stored by these names, and loading sorts entries by the "ACTIVITY" prefix;
    /// renamed or unprefixed members would not load back.
    /// </summary>
    [Serializable]
    public enum ActivityEnum
    {
        ACTIVITY_VANITAS,
        ACTIVITY_PAGES,
        ACTIVITY_GAME,
    }

    /// <summary>
    /// Loading sorts saved entries by the "TASK" prefix, and Enum.Parse throws on names that no
    /// longer exist, so renaming a member affects existing saves.
    /// </summary>
    [Serializable]
    public enum TaskEnum
    {
        TASK_LEVEL_HERONS_SANCTUARY,
        TASK_LEVEL_HUNTERS_CAVE,
        TASK_LEVEL_STEREOMA_BEACH_TEMPLE,
        TASK_LEVEL_BLACK_POND,
        TASK_LEVEL_SMILING_ISLANDS,
        TASK_LEVEL_WASTELAND,
        TASK_LEVEL_SILENT_FOREST,
        TASK_LEVEL_RED_FORTRESS,

        TASK_VANITA_WITHERED_FLOWER,
        TASK_VANITA_FOSSILIZED_EARTHWORM,
        TASK_VANITA_SEA_SHELL,
        TASK_VANITA_BROKEN_MIRROR,
        TASK_VANITA_LEAD_BELL,

        TASK_PAGE_WITHERED_FLOWER_PAGE_1,
        TASK_PAGE_WITHERED_FLOWER_PAGE_2,
        TASK_PAGE_WITHERED_FLOWER_PAGE_3,
        TASK_PAGE_WITHERED_FLOWER_PAGE_4,
        TASK_PAGE_WITHERED_FLOWER_PAGE_5,

        TASK_PAGE_FOSSILIZED_EARTHWORM_PAGE_1,
        TASK_PAGE_FOSSILIZED_EARTHWORM_PAGE_2,
        TASK_PAGE_FOSSILIZED_EARTHWORM_PAGE_3,
        TASK_PAGE_FOSSILIZED_EARTHWORM_PAGE_4,
        TASK_PAGE_FOSSILIZED_EARTHWORM_PAGE_5,

        TASK_PAGE_SEA_SHELL_PAGE_1,
        TASK_PAGE_SEA_SHELL_PAGE_2,
        TASK_PAGE_SEA_SHELL_PAGE_3,
        TASK_PAGE_SEA_SHELL_PAGE_4,
        TASK_PAGE_SEA_SHELL_PAGE_5,

        TASK_PAGE_BROKEN_MIRROR_PAGE_1,
        TASK_PAGE_BROKEN_MIRROR_PAGE_2,
        TASK_PAGE_BROKEN_MIRROR_PAGE_3,
        TASK_PAGE_BROKEN_MIRROR_PAGE_4,
        TASK_PAGE_BROKEN_MIRROR_PAGE_5,

        TASK_PAGE_LEAD_BELL_PAGE_1,
        TASK_PAGE_LEAD_BELL_PAGE_2,
        TASK_PAGE_LEAD_BELL_PAGE_3,
        TASK_PAGE_LEAD_BELL_PAGE_4,
        TASK_PAGE_LEAD_BELL_PAGE_5,

        TASK_DELIVER_PAGES_WITHERED_FLOWER,
        TASK_DELIVER_PAGES_FOSSILIZED_EARTHWORM,
        TASK_DELIVER_PAGES_SEA_SHELL,
        TASK_DELIVER_PAGES_BROKEN_MIRROR,
        TASK_DELIVER_PAGES_LEAD_BELL
    }

    /// <summary>
    /// Tasks form a tree through subtasks. FindTaskUpdates reads subtasks without a null check, so
    /// a leaf needs an empty list. The serialized state is overwritten on enable, first by
    /// UNAVAILABLE and then by the saved value.
    /// </summary>
    [Serializable]
    public class Task
    {
        public string name;
        public string description;

        public TaskEnum taskId;

        public int minutes;

        public TaskState state;

        public Limits limits;

        public List<Task> subtasks;

        /// <summary>
        /// Not serialized; FillTasksMetadata sets it on enable for tasks at every depth, and
        /// SomeChildTaskStarted depends on it.
        /// </summary>
        [NonSerialized]
        public Activity parentActivity;
    }

    [Serializable]
    public class Limits
    {
        public SceneSpawnPoint startPoint;
        public CollectableItem endCollectable;
        public VanitasItem endVanitas;
        public SceneSpawnPoint endPoint;
        public SceneSpawnPoint alternativeEndPoint;
        public bool finalTask;

        /// <summary>
        /// Starts when startPoint is set and equals the save's current spawn point. Otherwise a
        /// final task starts only when every other task in the same list is COMPLETED; it finds
        /// itself by its Limits reference. A final task with no siblings starts at once.
        /// </summary>
        public bool Starts(SaveGame saveGame, List<Task> siblings)
        {
            if(startPoint != null && startPoint == saveGame.currentSpawnPoint)
            {
                return true;
            }
            if(finalTask)
            {
                for (int i=0; i<siblings.Count; i++)
                {
                    if(siblings[i].limits == this)
                    {
                        continue;
                    }
                    if(siblings[i].state != TaskState.COMPLETED)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any one of the four conditions ends the task, and unset fields are skipped; with none of
        /// them set the task never completes.
        /// </summary>
        public bool Ends(SaveGame saveGame)
        {
            if(endCollectable != null && saveGame.collectedItems.Contains(endCollectable))
            {
                return true;
            }
            if (endVanitas != null && saveGame.vanitasItems.Contains(endVanitas))
            {
                return true;
            }
            if (endPoint != null && endPoint == saveGame.currentSpawnPoint)
            {
                return true;
            }
            if (alternativeEndPoint != null && alternativeEndPoint == saveGame.currentSpawnPoint)
            {
                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class Activity
    {
        public string name;
        public string description;

        public ActivityEnum activityId;

        public int minutes;

        public TaskState state;

        public List<Task> tasks;

        /// <summary>
        /// Checks only the direct tasks, not their subtasks, and returns true for an empty list.
        /// </summary>
        public bool AllTasksCompleted()
        {
            for (int i=0; i < tasks.Count; i++)
            {
                if(tasks[i].state != TaskState.COMPLETED)
                {
                    return false;
                }
            }
            return true;
        }
    }

    #endregion

    /// <summary>
    /// Later loads find no entries, so every state stays at UNAVAILABLE, the value set by
    /// FillActivitiesMetadata.
    /// </summary>
    public static void ClearActivities()
    {
        PlayerPrefs.DeleteKey(activityStatusKey);
    }

    public static string activityStatusKey = "activity_states";

    /// <summary>
    /// For each activity, task updates are gathered first, so the activity's own checks see the
    /// states just changed. A task starting at any depth starts its activity in the same call, and
    /// the activity completes once all its direct tasks are COMPLETED. Updates are sorted per
    /// activity and not across activities. State is saved after every call, even when nothing
    /// changed.
    /// </summary>
    public void FindActivityUpdates(SaveGame saveGame)
    {
        for(int i=0; i<AllActivities.Count; i++)
        {
            Activity activity = AllActivities[i];
            List<TaskUpdate> updates = FindTaskUpdates(activity.tasks, saveGame, 1); // priority starting at 1, we give 0 to activities
            switch(activity.state)
            {
                case TaskState.UNAVAILABLE:
                    if(SomeChildTaskStarted(activity, updates))
                    {
                        activity.state = TaskState.ONGOING;
                        updates.Add(new TaskUpdate { activity = activity, type = UpdateType.ACTIVITY, action = TaskAction.STARTED, priority = 0 });
                    }
                    break;
                case TaskState.ONGOING:
                    if(activity.AllTasksCompleted())
                    {
                        activity.state = TaskState.COMPLETED;
                        updates.Add(new TaskUpdate { activity = activity, type = UpdateType.ACTIVITY, action = TaskAction.COMPLETED, priority = 0 });
                    }
                    break;
                case TaskState.COMPLETED:
                    break;
            }
            updates.Sort(TaskUpdate.Comparer);
            for(int j=0; j<updates.Count; j++)
            {
                pendingTaskUpdates.Enqueue(updates[j]);
            }
        }
        SaveActivitiesState();
    }

    /// <summary>
    /// Looks only at the updates from the current call, so a task that started in an earlier call
    /// does not count here.
    /// </summary>
    public bool SomeChildTaskStarted(Activity activity, List<TaskUpdate> updates)
    {
        for(int i=0; i<updates.Count; i++)
        {
            if(updates[i].type == UpdateType.TASK && updates[i].task.parentActivity == activity && updates[i].action == TaskAction.STARTED)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Depth-first: each task's subtasks are checked before the task itself, and the whole list is
    /// passed to Starts as the task's siblings. A subtask that completes in this call is already
    /// COMPLETED when a finalTask sibling higher up is checked.
    /// </summary>
    public List<TaskUpdate> FindTaskUpdates(List<Task> tasks, SaveGame saveGame, int priority)
    {
        List<TaskUpdate> updates = new List<TaskUpdate>();
        for(int i=0; i<tasks.Count; i++)
        {
            Task task = tasks[i];
            updates.AddRange(FindTaskUpdates(task.subtasks, saveGame, priority + 1));
            switch(task.state)
            {
                case TaskState.UNAVAILABLE:
                    if(task.limits.Starts(saveGame, tasks))
                    {
                        task.state = TaskState.ONGOING;
                        updates.Add(new TaskUpdate { task = task, type = UpdateType.TASK, action = TaskAction.STARTED, priority = priority});
                    }
                    break;
                case TaskState.ONGOING:
                    if(task.limits.Ends(saveGame))
                    {
                        task.state = TaskState.COMPLETED;
                        updates.Add(new TaskUpdate { task = task, type = UpdateType.TASK, action = TaskAction.COMPLETED, priority = priority });
                    }
                    break;
                case TaskState.COMPLETED:
                    break;
            }
        }
        return updates;
    }

    /// <summary>
    /// The order matters: loading first and then filling would reset every loaded state to
    /// UNAVAILABLE.
    /// </summary>
    public override void BehaviourInstanceOnEnable()
    {
        FillActivitiesMetadata();
        LoadActivitiesState();
    }

    public void LoadActivitiesState()
    {
        // With no saved key the empty-string default is parsed, and LoadStateFromString handles
        // that as a new save.
        LoadStateFromString(PlayerPrefs.GetString(activityStatusKey, ""));
    }

    public void SaveActivitiesState()
    {
        PlayerPrefs.SetString(activityStatusKey, getStringState());
    }

    /// <summary>
    /// Ignores whatever states the asset holds; everything becomes UNAVAILABLE until saved states
    /// are loaded.
    /// </summary>
    public void FillActivitiesMetadata()
    {
        for(int i=0;i<AllActivities.Count; i++)
        {
            Activity activity = AllActivities[i];
            FillTasksMetadata(activity.tasks, activity);
            activity.state = TaskState.UNAVAILABLE;
        }
    }

    public void FillTasksMetadata(List<Task> tasks, Activity parent)
    {
        for(int i=0; i<tasks.Count; i++)
        {
            FillTasksMetadata(tasks[i].subtasks, parent);
            tasks[i].parentActivity = parent;
            tasks[i].state = TaskState.UNAVAILABLE;
        }
    }

    /// <summary>
    /// The queues are drained only for the PlayStation5 store; all other stores leave both queues
    /// growing.
    /// </summary>
    public override void BehaviourInstanceUpdate()
    {
        if (BuildGameManager.Instance.Store == BuildGameManager.StoreIntegration.PlayStation5)
        {
            PlayStationCheckTrophies();
            PlayStationCheckActivities();
        }
    }

    #region Serialization
    /// <summary>
    /// Wraps the list in a class because JsonUtility serializes objects and not a bare list at the
    /// top level. Each entry is "NAME:STATE".
    /// </summary>
    [Serializable]
    public class TaskStatusStored
    {
        public List<string> taskStatus;
    }

    /// <summary>
    /// Each entry is split at ':'. For example "TASK_VANITA_SEA_SHELL:COMPLETED" sets
    /// Tasks[TASK_VANITA_SEA_SHELL] to COMPLETED. An entry without ':' or with an unknown name
    /// throws. A later entry for the same ID overwrites an earlier one. IDs not found in the text
    /// keep their current state.
    /// </summary>
    public void LoadStateFromString(string text)
    {
        Dictionary<TaskEnum, TaskState> Tasks = new Dictionary<TaskEnum, TaskState>();
        Dictionary<ActivityEnum, TaskState> Activities = new Dictionary<ActivityEnum, TaskState>();
        TaskStatusStored taskStatus = JsonUtility.FromJson<TaskStatusStored>(text);
        if (taskStatus == null)
        {
            // new save, fill with empty defaults
            taskStatus = new TaskStatusStored { taskStatus = new List<string>() };
        }
        for (int i = 0; i < taskStatus.taskStatus.Count; i++)
        {
            string[] split = taskStatus.taskStatus[i].Split(":");
            TaskState state = (TaskState)Enum.Parse(typeof(TaskState), split[1]);
            if (split[0].StartsWith("ACTIVITY"))
            {
                ActivityEnum act = (ActivityEnum)Enum.Parse(typeof(ActivityEnum), split[0]);
                Activities[act] = state;
            }
            if (split[0].StartsWith("TASK"))
            {
                TaskEnum task = (TaskEnum)Enum.Parse(typeof(TaskEnum), split[0]);
                Tasks[task] = state;
            }
        }
        for (int i = 0; i < AllActivities.Count; i++)
        {
            Activity activity = AllActivities[i];
            if (Activities.ContainsKey(activity.activityId))
            {
                activity.state = Activities[activity.activityId];
            }
            LoadTasksState(activity.tasks, Tasks);
        }
    }

    /// <summary>
    /// Walks all depths and matches by taskId, so tasks sharing an ID all get the same stored
    /// state.
    /// </summary>
    public void LoadTasksState(List<Task> tasks, Dictionary<TaskEnum, TaskState> Tasks)
    {
        for (int i = 0; i < tasks.Count; i++)
        {
            LoadTasksState(tasks[i].subtasks, Tasks);
            if (Tasks.ContainsKey(tasks[i].taskId))
            {
                tasks[i].state = Tasks[tasks[i].taskId];
            }
        }
    }

    /// <summary>
    /// Writes each activity's entry followed by its tasks, subtasks before their parent. For
    /// example {"taskStatus":["ACTIVITY_PAGES:ONGOING","TASK_PAGE_SEA_SHELL_PAGE_1:COMPLETED"]},
    /// which LoadStateFromString reads back.
    /// </summary>
    public string getStringState()
    {
        TaskStatusStored taskStatus = new TaskStatusStored();
        taskStatus.taskStatus = new List<string>();
        for (int i = 0; i < AllActivities.Count; i++)
        {
            Activity activity = AllActivities[i];
            taskStatus.taskStatus.Add($"{activity.activityId.ToString()}:{activity.state.ToString()}");
            AppendTasksState(activity.tasks, taskStatus.taskStatus);
        }
        return JsonUtility.ToJson(taskStatus);
    }

    public void AppendTasksState(List<Task> tasks, List<string> status)
    {
        for (int i = 0; i < tasks.Count; i++)
        {
            AppendTasksState(tasks[i].subtasks, status);
            status.Add($"{tasks[i].taskId.ToString()}:{tasks[i].state.ToString()}");
        }
    }
    #endregion
}
