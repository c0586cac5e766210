using System;
using UnityEngine;

/// <summary>
/// Turns the first finger on the screen into a horizontal drag for the carousel beside it. The
/// select scripts enable it only while their carousel is shown, so touches elsewhere in the menus
/// do not move a hidden carousel.
/// </summary>
public class SlideCarousel : MonoBehaviour
{
    public event Action TouchStarted, TouchEnded;

    /// <summary>
    /// Horizontal pixels the finger has moved since the touch began; negative when dragged left.
    /// </summary>
    internal float fRelativePosition;

    private float fTouchStartX;
    private bool bTouchActive;

    void Update()
    {
        if (Input.touchCount < 1)
        {
            return;
        }

        Touch touch = Input.GetTouch(0);

        switch (touch.phase)
        {
            case TouchPhase.Began:
                fTouchStartX = touch.position.x;
                fRelativePosition = 0f;
                bTouchActive = true;

                if (TouchStarted != null)
                {
                    TouchStarted();
                }
                break;

            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                // A touch that began while the carousel was disabled has no start point, so it is
                // ignored until the finger lifts.
                if (bTouchActive)
                {
                    fRelativePosition = touch.position.x - fTouchStartX;
                }
                break;

            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                if (bTouchActive)
                {
                    fRelativePosition = touch.position.x - fTouchStartX;
                    EndTouch();
                }
                break;
        }
    }

    void OnDisable()
    {
        // The carousel is closed while a finger may still be down; ending the touch here stops the
        // listeners from carrying a stale drag into the next time the carousel opens.
        if (bTouchActive)
        {
            EndTouch();
        }
    }

    private void EndTouch()
    {
        bTouchActive = false;

        if (TouchEnded != null)
        {
            TouchEnded();
        }
    }
}
