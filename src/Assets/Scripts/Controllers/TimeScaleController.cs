using UnityEngine;

// slow motion: the game runs at a changed time scale for a while of real time, then at the default again
public class TimeScaleController : MonoBehaviour
{
    static TimeScaleController _instance;

    const float DefaultTimescale = 1f;

    bool isChanged;
    float timeLeft;

    public static TimeScaleController Instance
    {
        get { return _instance; }
    }

    public TimeScaleController()
    {
        _instance = this;
    }

    public void ChangeGameTimescale(float scale, float duration)
    {
        Time.timeScale = scale;
        timeLeft = duration;
        isChanged = true;
    }

    public void RestoreDefaultTimescale()
    {
        isChanged = false;
        timeLeft = 0f;
        Time.timeScale = DefaultTimescale;
    }

    void Update()
    {
        // a paused or stopped game (time scale 0) keeps the rest of its slow motion
        if (!isChanged || Time.timeScale == 0f)
        {
            return;
        }

        timeLeft -= Time.unscaledDeltaTime;
        if (timeLeft <= 0f)
        {
            RestoreDefaultTimescale();
        }
    }
}
