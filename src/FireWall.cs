/*
 * Once lit, stretches a wall backward over time at a rate set by the wave number shown on screen,
 * and turns on two exit seals once its length passes 200. KindleFireWall lights it after a three
 * second delay, and Reset restores it after a level load or level reset. bIsIgnited and
 * bPlayerDeath are static, so every instance and other classes share them.
 */
using UnityEngine;

public class FireWall : MonoBehaviour
{
    #region FIELDS

    public static bool bIsIgnited = false;
    public static bool bPlayerDeath;
    [SerializeField]
    private int iFieldLength;
    [SerializeField]
    private float fSpeed, fInitialWidth;
    private float fDesiredLength = 50f;
    private int iSpeedLevel;

    private bool bIsExitClosed;
    public GameObject gameobjExitSealLeft, gameobjExitSealRight;

    #endregion FIELDS

    private void OnEnable()
    {
        EnvironmentLoader.instance.AfterLevelLoad += Reset;
        GameSceneManager.instance.AfterResetLevel += Reset;
    }

    private void OnDisable()
    {
        EnvironmentLoader.instance.AfterLevelLoad -= Reset;
        GameSceneManager.instance.AfterResetLevel -= Reset;
    }

    internal void KindleFireWall()
    {
        Invoke("CommenceFireWall", 3f);
    }

    private void Update()
    {
        if (bIsIgnited)
        {
            // Growth per second is wave level times fSpeed. At wave 4 with fSpeed 2 the length
            // climbs by 8 a second, so it goes from 50 to past 200 in under 19 seconds.
            fDesiredLength += iSpeedLevel * Time.deltaTime * fSpeed;
            transform.GetChild(0).localScale = new Vector3(1f, fDesiredLength, fInitialWidth);

            transform.localPosition = Vector3.back * transform.GetChild(0).localScale.y;

            //close exit seal when wall reaches a length of 200.
            if (!bIsExitClosed && fDesiredLength > 200)
            {
                gameobjExitSealLeft.SetActive(true);
                gameobjExitSealRight.SetActive(true);
            }
        }
    }

    private void CommenceFireWall()
    {
        if (!bPlayerDeath)
        {
            bIsIgnited = true;
            gameObject.SetActive(true);
            // int.Parse throws if the wave text is not a whole number, and every wave above 10
            // runs at level 10.
            iSpeedLevel = int.Parse(GameSceneManager.instance.textWaveNumber.text);
            if (iSpeedLevel > 10)
                iSpeedLevel = 10;
        }
        else
        {
            // After a player death the wall is shown but stays unlit, so Update leaves it
            // unchanged.
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Restores the starting length of 50, hides the wall and both exit seals, and drops a
    /// kindling still pending, which would light the wall after the reset.
    /// </summary>
    internal void Reset()
    {
        CancelInvoke("CommenceFireWall");
        bIsIgnited = false;
        bIsExitClosed = false;

        transform.localPosition = Vector3.zero;
        fDesiredLength = 50f;
        // Deactivating the object triggers OnDisable, which unhooks Reset from both events until
        // the object is enabled again.
        gameObject.SetActive(false);

        gameobjExitSealLeft.SetActive(false);
        gameobjExitSealRight.SetActive(false);
    }
}
