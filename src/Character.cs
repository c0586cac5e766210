using UnityEngine;

[CreateAssetMenu()]
public class Character : ScriptableObject
{
    /// <summary>
    /// Content source decides default unlocks when defaults are loaded. Undefined is treated as an
    /// error and stays locked.
    /// </summary>
    public enum ContentSourceOptions
    {
        Undefined,
        Default,
        Loot
    }

    public GameObject gameobjAvatar;

    // This is the default name of the Character, eg "Turtle"
    public string strName;

    // This is the translated name of the Character, eg "Tortuga" for Spanish
    public string strTranslatedName;

    // This is the presented name of the Character, eg "Turtle, the Voyager"
    public string strPresentedName;

    public ContentSourceOptions contentSource;
}
