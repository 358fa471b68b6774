/*
 * Base popup. Show activates it and stores a close callback, and OnClose deactivates it and runs
 * that callback; Escape also closes it. While it is enabled, the shared UI canvas renders as a
 * screen-space overlay, and it switches back to camera mode on disable.
 */
using System;
using UnityEngine;

public class UIPopup : MonoBehaviour
{
    protected Action closeCallback;

    protected virtual void OnEnable()
    {
        UIController.Instance.UICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
    }

    protected virtual void OnDisable()
    {
        UIController.Instance.UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
    }

    public virtual void OnClose()
    {
        gameObject.SetActive(false);
        if (closeCallback != null)
            closeCallback();
    }

    public virtual void Show(Action onClose = null)
    {
        gameObject.SetActive(true);
        closeCallback = onClose;
    }

    protected virtual void Update()
    {
        if (!gameObject.activeInHierarchy)
            return;

        if (Input.GetKeyDown(KeyCode.Escape))
            OnClose();
    }
}
