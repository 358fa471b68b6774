/*
 * Shows the main skin's time left kept by GameSession. Refresh writes GameSession.TimeLeftString
 * to the label and the clamped TimeLeftRatio to the fill, and it runs on start, on enable and on
 * each OnSkinTimeLeftChanged event. The handler is attached at most once, tracked by isSubscribed,
 * and detached on disable or destroy. While GameSession.Instance is null, nothing is attached or
 * changed.
 */
using UnityEngine;
using UnityEngine.UI;

// the main skin's time left on the menu screens: the time as text and, if given, a fill of the time ratio
public class UISkinTimer : MonoBehaviour
{
    public Text lbl_time;
    public Image img_fill;

    bool isSubscribed;

    /// <summary>
    /// Repeats OnEnable's work so that a GameSession missing at OnEnable is picked up here, and
    /// isSubscribed prevents a second attachment.
    /// </summary>
    private void Start()
    {
        Subscribe();
        Refresh();
    }

    private void OnEnable()
    {
        Subscribe();
        Refresh();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }

    public void Init()
    {
        Refresh();
    }

    public void ShowTime()
    {
        if (lbl_time)
        {
            lbl_time.gameObject.SetActive(true);
        }
        Refresh();
    }

    public void HideTime()
    {
        if (lbl_time)
        {
            lbl_time.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves a UI element by its anchored y and any other object by its local y, and the other axes
    /// keep their values.
    /// </summary>
    public void SetTimerY(float y)
    {
        RectTransform rect = transform as RectTransform;
        if (rect)
        {
            Vector2 pos = rect.anchoredPosition;
            pos.y = y;
            rect.anchoredPosition = pos;
        }
        else
        {
            Vector3 pos = transform.localPosition;
            pos.y = y;
            transform.localPosition = pos;
        }
    }

    // the time added by a video counts up (GameSession animates it); the time is shown meanwhile
    public void StartTimeRefill()
    {
        ShowTime();
    }

    public void StopTimeRefill()
    {
        Refresh();
    }

    void OnSkinTimeLeftChanged()
    {
        Refresh();
    }

    void Refresh()
    {
        if (GameSession.Instance == null)
        {
            return;
        }
        if (lbl_time)
        {
            lbl_time.text = GameSession.TimeLeftString;
        }
        if (img_fill)
        {
            float ratio = GameSession.TimeLeftRatio;
            // NaN becomes an empty fill here because Mathf.Clamp01 would pass it through, and
            // infinity is emptied too rather than clamped to full.
            if (float.IsNaN(ratio) || float.IsInfinity(ratio))
            {
                ratio = 0f;
            }
            img_fill.fillAmount = Mathf.Clamp01(ratio);
        }
    }

    void Subscribe()
    {
        if (isSubscribed || GameSession.Instance == null)
        {
            return;
        }
        isSubscribed = true;
        GameSession.Instance.OnSkinTimeLeftChanged += OnSkinTimeLeftChanged;
    }

    void Unsubscribe()
    {
        if (!isSubscribed)
        {
            return;
        }
        // Cleared even when no session exists, so a later Subscribe can attach to a new Instance.
        isSubscribed = false;
        if (GameSession.Instance != null)
        {
            GameSession.Instance.OnSkinTimeLeftChanged -= OnSkinTimeLeftChanged;
        }
    }
}
