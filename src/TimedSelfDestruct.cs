/*
 * Once fTimeRemaining seconds of scaled time pass after each enable, destroys its object, or only
 * deactivates it when bIsActualDestroy is false.
 */
using UnityEngine;

public class TimedSelfDestruct : MonoBehaviour
{
    public float fTimeRemaining;
    private float fLifetime;
    public bool bIsActualDestroy;

    private void OnEnable()
    {
        fLifetime = Time.time + fTimeRemaining;
    }

    void Update()
    {
        if (Time.time > fLifetime)
        {
            if (bIsActualDestroy)
                Destroy(gameObject);
            else
                gameObject.SetActive(false);
        }
    }
}
