using UnityEngine;

public class Shadow : MonoBehaviour
{
    public Transform transformTarget;
    private Vector3 fInitialScale;

    private void Start()
    {
        fInitialScale = transform.localScale;
        transform.localPosition = Vector3.zero;
    }

    private void Update()
    {
        // Shrinks with distance to the target, e.g. 10 units away gives half the initial scale.
        transform.localScale = fInitialScale / (1f + Vector3.Distance(transform.position, transformTarget.position)/10f );
    }
}
