using System;
using UnityEngine;

// a tap on this object's collider calls OnClick with this object; a press dragged away first (a swipe) does not
public class ClickDetector : MonoBehaviour
{
    public Action<GameObject> OnClick;

    // the farthest a press may move, in parts of the screen width, to be a tap
    const float MaxTapMove = 0.03f;

    Vector3 pressPos;

    private void OnMouseDown()
    {
        pressPos = Input.mousePosition;
    }

    // sent by Unity only when the press began and ended on this collider
    private void OnMouseUpAsButton()
    {
        if ((Input.mousePosition - pressPos).magnitude > Screen.width * MaxTapMove)
        {
            return;
        }
        if (OnClick != null)
        {
            OnClick(gameObject);
        }
    }
}
