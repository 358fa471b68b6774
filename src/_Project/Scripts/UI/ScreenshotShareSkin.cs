using UnityEngine;

// a picture of a skin's page, shared at once
public class ScreenshotShareSkin : ScreenshotShare
{
    Player skin;

    public void Init(Player _skin)
    {
        Init();
        skin = _skin;
    }

    // the previous picture is freed by the next Init
    public void TakeShot()
    {
        TakeShot(FinishShare);
    }

    protected override string GetShareText()
    {
        if (!skin)
        {
            return base.GetShareText();
        }
        string skinName = Localized("lbl_skin_" + skin.name, skin.Label);
        return string.Format(Localized("share_skin_text", "Look at my skin: {0}!"), skinName);
    }
}
