using UnityEngine;

// a picture of a skin's page, shared at once
public class ScreenshotShareSkin : ScreenshotShare
{
    public void Init(Player _skin)
    {
        Init();
    }

    // the previous picture is freed by the next Init
    public void TakeShot()
    {
        TakeShot(FinishShare);
    }
}
