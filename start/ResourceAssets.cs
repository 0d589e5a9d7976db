// Assets the game loads by name from its Resources folders, as the asset database would hand them over:
// the achievements manager (every achievement of the game, and one activity whose task starts at the
// start spawn point and ends at the credits) and the global materials. Placeholders: the real activity
// tree and shaders lie in data this repository lacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static AchievementsManager;

public static partial class GameAssets
{
    public static AchievementsManager Achievements;
    public static GlobalMaterials Materials;

    static partial void CreateResourceAssets()
    {
        Achievements = Build.Asset<AchievementsManager>("AchievementsManager", m =>
        {
            m.AllAchievements = Enum.GetValues(typeof(AchievementEnum)).Cast<AchievementEnum>()
                .Select(id => new Achievement(id)).ToList();
            m.AllActivities = new List<Activity>
            {
                new Activity
                {
                    activityId = ActivityEnum.ACTIVITY_GAME,
                    tasks = new List<Task>
                    {
                        new Task
                        {
                            taskId = TaskEnum.TASK_LEVEL_HERONS_SANCTUARY,
                            limits = new Limits { startPoint = StartSpawn, endPoint = CreditsSpawn },
                            subtasks = new List<Task>(),
                        },
                    },
                },
            };
        });
        Materials = Build.Asset<GlobalMaterials>("GlobalMaterials", g =>
        {
            g.VolumetricOverlay = new Material(Shader.Find("Sprites/VolumetricOverlay")) { name = "VolumetricOverlay" };
            g.ZWriteOnly = new Material(Shader.Find("Hidden/ZWriteOnly")) { name = "ZWriteOnly" };
            g.ZWriteOnlyDebug = new Material(Shader.Find("Hidden/ZWriteOnlyDebug")) { name = "ZWriteOnlyDebug" };
        });
        EngineStandIn.AddResource("AchievementsManager", Achievements);
        EngineStandIn.AddResource("GlobalMaterials", Materials);
    }
}
