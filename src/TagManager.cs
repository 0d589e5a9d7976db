/*
 * Component holding the CustomTags of its object. CrushDetector and CameraMover find it from a
 * collider or GameObject through IndexedMonoBehaviour and query it for a tag.
 */
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

public class TagManager : IndexedMonoBehaviour<TagManager>
{

    public CustomTags[] tags;

    public bool taggedWith(CustomTags tag)
    {
        for (int i = tags.Length-1; i >= 0; i--)
        {
            if (tag.Equals(tags[i]))
                return true;
        }
        return false;
    }

    public override TagManager GetSelf()
    {
        return this;
    }



    public static bool isTaggedWith(GameObject go, CustomTags tag)
    {
        TagManager m;
        // Objects without a TagManager count as untagged.
        if (TryGetMonoBehaviour(go, out m))
            return m.taggedWith(tag);
        return false;
        
    }
}
