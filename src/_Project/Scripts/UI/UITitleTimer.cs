/*
 * Keeps a text label showing GameSession.TimeLeftString. UpdateLabel runs on start, on enable and
 * on each OnSkinTimeLeftChanged event, and it is attached once through isSubscribed and detached
 * on disable or destroy.
 */
using UnityEngine;
using UnityEngine.UI;

// the title's timer label: the main skin's time left, kept current while it is shown
public class UITitleTimer : MonoBehaviour
{
    public Text lbl_time;

    bool isSubscribed;

    private void Start()
    {
        Subscribe();
        UpdateLabel();
    }

    private void OnEnable()
    {
        Subscribe();
        UpdateLabel();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }

    public void UpdateLabel()
    {
        if (!lbl_time)
        {
            // Without an assigned label it falls back to a Text on this object, and with neither a
            // label nor a GameSession it does nothing.
            lbl_time = GetComponent<Text>();
        }
        if (!lbl_time || GameSession.Instance == null)
        {
            return;
        }
        lbl_time.text = GameSession.TimeLeftString;
    }

    void Subscribe()
    {
        if (isSubscribed || GameSession.Instance == null)
        {
            return;
        }
        isSubscribed = true;
        GameSession.Instance.OnSkinTimeLeftChanged += UpdateLabel;
    }

    void Unsubscribe()
    {
        if (!isSubscribed)
        {
            return;
        }
        isSubscribed = false;
        if (GameSession.Instance != null)
        {
            GameSession.Instance.OnSkinTimeLeftChanged -= UpdateLabel;
        }
    }
}
