using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the shop's scroll view and shrinks the item listings as they scroll away from its
/// centre, so the listing in the middle stands out.
/// </summary>
public class ScrollViewItemScaler : MonoBehaviour
{
    // A listing this far from the view's centre, or further, has the minimum scale.
    private const float fScaleDistance = 800f;
    private const float fMinimumItemScale = 0.8f;

    private List<Transform> lstItemTransforms = new List<Transform>();

    /// <summary>
    /// Takes the listings under the content object, child 0, which is InAppPurchase's item list
    /// parent. Called once the shop has created its listings.
    /// </summary>
    public void FetchChildTransforms()
    {
        Transform transformContent = transform.GetChild(0);

        lstItemTransforms.Clear();
        for (int i = 0; i < transformContent.childCount; i++)
        {
            lstItemTransforms.Add(transformContent.GetChild(i));
        }
    }

    void Update()
    {
        for (int i = 0; i < lstItemTransforms.Count; i++)
        {
            // The view's own position is its centre; Lerp clamps, so listings beyond
            // fScaleDistance keep the minimum scale.
            float fDistance = Vector3.Distance(lstItemTransforms[i].position, transform.position);
            float fScale = Mathf.Lerp(1f, fMinimumItemScale, fDistance / fScaleDistance);

            lstItemTransforms[i].localScale = new Vector3(fScale, fScale, 1f);
        }
    }
}
