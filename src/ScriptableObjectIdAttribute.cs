/*
 * Declares the Id-marking attribute and a second asset base using it.
 */
using UnityEngine;

public class BaseScriptableObject : ScriptableObject
{
    [ScriptableObjectIdAttribute]
    public string Id;
}

public class ScriptableObjectIdAttribute : PropertyAttribute { }
