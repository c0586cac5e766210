using UnityEngine;

/// <summary>
/// The only translated text the assets hold is the names, so the language choice is applied to
/// the selection name labels.
/// </summary>
public class LanguageLoader : MonoBehaviour
{
    internal static LanguageLoader instance;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A cloud load replaces the selected character and skin, so their labels are refreshed in the
    /// language kept in PlayerPrefs (0, the default, is English; any other the translation).
    /// </summary>
    internal void ForceUpdateLanguage()
    {
        bool bTranslated = PlayerPrefs.GetInt("language", 0) != 0;

        Character character = CharacterSelect.instance.selectedCharacter;
        CharacterSelect.instance.textSelectionName.text = bTranslated ? character.strTranslatedName : character.strName;

        CharacterSkin skin = CharacterSkinSelect.instance.selectedSkin;
        CharacterSkinSelect.instance.textSelectionName.text = bTranslated ? skin.strTranslatedName : skin.strName;
    }
}
