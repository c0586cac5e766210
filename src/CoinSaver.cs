/*
 * Keeps the player's coin total as a float, shows it in a UI text, and stores it as an integer
 * read back from that text through the inherited save data under the key SetKey returns. Awake
 * sets the static instance, and OnEnable hooks saving to UIManager.PlayerHasDied. Load falls back
 * to zero and writes storage at once when no stored value exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinSaver : Persistent {
	public Text textCoinStash;

	public float fCurrentCoinStash;
	public float fCoinsEarnedInRound;

	internal static CoinSaver instance;

    protected override void Awake() {
        base.Awake();
        instance = this;
    }

    protected override void OnEnable() {
        base.OnEnable();
        UIManager.PlayerHasDied += PublicSave;
    }

    protected override string SetKey() => strUniqueIdentifier;

    /// <summary>
    /// The stored value is parsed from the label, not the float, so the label must hold a whole
    /// number.
    /// </summary>
    protected override void Save() => saveData.Save(strKey, int.Parse(textCoinStash.text));

	public void PublicSave() => Save();

    internal void UpdateCoinStashAndSave(float fValue) {
        fCurrentCoinStash += fValue;
        textCoinStash.text = fCurrentCoinStash.ToString();
		// Flooring before its Save keeps the label whole; e.g. 10 + 2.5 gives 12.5, shown and
		// saved as 12.
		FloorCurrentCoinStash();
    }

    protected override void Load() {
        int iResult = 0;
        if (saveData.Load(strKey, ref iResult)) {
            fCurrentCoinStash = iResult;
            textCoinStash.text = fCurrentCoinStash.ToString();
        } else {
            fCurrentCoinStash = 0;
            textCoinStash.text = "0";

            Save();
            SaveManager.instance.WriteAll();
        }

        // Re-reads the label so the float matches what is displayed and stored.
        fCurrentCoinStash = int.Parse(textCoinStash.text);
    }

    internal void UpdateCoinStash(float fValue) {
		fCurrentCoinStash += fValue;
        textCoinStash.text = fCurrentCoinStash.ToString();
        // Unlike UpdateCoinStashAndSave, this also counts round earnings but neither floors nor
        // saves.
        fCoinsEarnedInRound += fValue;
    }

	private void SaveAndWrite() {
		Save();
        SaveManager.instance.WriteAll();
    }

    internal void WipeProgress() {
        fCurrentCoinStash = 0;
        textCoinStash.text = "0";
        Save();
        SaveManager.instance.WriteAll();
    }
    internal void FloorCurrentCoinStash() {
        fCurrentCoinStash = Mathf.Floor(fCurrentCoinStash);
		fCoinsEarnedInRound = Mathf.Floor(fCoinsEarnedInRound);
        textCoinStash.text = fCurrentCoinStash.ToString();
		Save();
    }
}
