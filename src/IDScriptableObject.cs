/*
 * Asset base holding a string Id marked with ScriptableObjectIdAttribute.
 */
using UnityEngine;

public class IDScriptableObject : ScriptableObject
{ 
    [ScriptableObjectIdAttribute]
    public string Id;
}
