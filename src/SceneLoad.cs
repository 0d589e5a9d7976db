/// <summary>
/// Payload of SceneLoadGameEvent: the spawn point to load, whose scene is the one loaded.
/// </summary>
[System.Serializable]
public class SceneLoad
{
    public SceneSpawnPoint spawnPoint;
}
