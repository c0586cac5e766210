using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the high score; the death screen reads bNewHighscore to show its banner.
/// </summary>
public class ScoreSaver : Persistent
{
    internal static ScoreSaver instance;

    public Text textHighScore;

    internal static bool bNewHighscore;

    private int iHighScore;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    // PlayerHasDied is raised before the death screen picks its banners, so the flag is fresh.
    protected override void OnEnable()
    {
        base.OnEnable();
        UIManager.PlayerHasDied += CompareHighScore;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UIManager.PlayerHasDied -= CompareHighScore;
    }

    private void CompareHighScore()
    {
        bNewHighscore = GameSceneManager.instance.iPlayerScore > iHighScore;
        if (bNewHighscore)
        {
            iHighScore = GameSceneManager.instance.iPlayerScore;
            textHighScore.text = iHighScore.ToString();
            // UIManager writes the file right after PlayerHasDied.
            Save();
        }
    }

    protected override string SetKey()
    {
        return strUniqueIdentifier;
    }

    protected override void Save()
    {
        saveData.Save(strKey, iHighScore);
    }

    protected override void Load()
    {
        if (!saveData.Load(strKey, ref iHighScore))
        {
            iHighScore = 0;
            Save();
        }
        textHighScore.text = iHighScore.ToString();
    }
}
