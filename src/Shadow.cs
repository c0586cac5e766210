/*
 * Shrinks a shadow as its target moves away, dividing its starting scale by one plus a tenth of
 * the distance, so at distance 10 it is half size.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
    public Transform transformTarget;
    private Vector3 vect3InitialScale;

    private void Start()
    {
        vect3InitialScale = transform.localScale;
        transform.localPosition = Vector3.zero;
    }

    private void Update()
    {
        transform.localScale = vect3InitialScale / (1f + Vector3.Distance(transform.position, transformTarget.position)/10f );
    }
}
