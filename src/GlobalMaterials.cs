/*
 * Lazily loads a GlobalMaterials asset named after the type from Resources on first access and
 * caches it. A failed load is logged and cached as null, so later accesses return null without
 * retrying. BuildInstance just forces that first access, and OnDestroy clears both statics so the
 * next access loads again.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GlobalMaterials", menuName = "Singletons/GlobalMaterials", order = 0)]
public class GlobalMaterials : ScriptableObject
{
    public Material VolumetricOverlay;
    public Material ZWriteOnly;
    public Material ZWriteOnlyDebug;

    static GlobalMaterials _instance = null;
    static bool _instantiated = false;

    public static GlobalMaterials Instance
    {
        get
        {
            if (!_instantiated)
            {
                string SOName = typeof(GlobalMaterials).Name;
                GlobalMaterials loadedAsset = Resources.Load<GlobalMaterials>(SOName);

                if (loadedAsset == null)
                {
                    Debug.LogError("Could not find a Scriptable Object with the name: " + SOName + " on the Resources folder.");
                    _instance = null;
                }
                else
                {
                    _instance = loadedAsset;
                }
                // Set even when loading failed, which is why a missing asset is reported only
                // once.
                _instantiated = true;
            }
            return _instance;
        }
    }

    public static void BuildInstance()
    {
        var i = Instance;
    }

    void OnDestroy()
    {
        _instantiated = false;
        _instance = null;
    }
}
