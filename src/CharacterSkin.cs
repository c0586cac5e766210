/*
 * Asset holding one skin's names, unlock source, material, animator and attachment prefabs,
 * creatable from the Unity Assets menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class CharacterSkin : ScriptableObject
{
    public enum ContentSourceOptions
    {
        Undefined,
        Default,
        Loot
    };

    public string strName;
    public string strTranslatedName;
    public string strPresentedName;

    /// <summary>
    /// Stays Undefined until a source is chosen on the asset.
    /// </summary>
    public ContentSourceOptions contentSource = ContentSourceOptions.Undefined;

    public Material mat;
    public RuntimeAnimatorController anim;

    public GameObject gameobjHead;
    public GameObject gameobjFace;

    public GameObject gameobjHand;

    public GameObject gameobjBack;
    public GameObject gameobjFX;

}
