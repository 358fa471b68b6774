/*
 * Popup that previews a share texture. Closing clears the preview, unloads the collection's share
 * data and shows its share button again; OnShare finishes the share first and then closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupShare : UIPopup
{
    public RawImage img_share_preview_raw;
    
    public void Show(Texture2D sprShare, System.Action onClose = null)
    {
        Show(onClose);

        var srcRect = img_share_preview_raw.GetComponent<RectTransform>();
        // Texture aspect divided by preview aspect: a 1000x500 texture in a 200x200 rect gives 2 /
        // 1 = 2.
        float uvHeight = ((float)sprShare.width / sprShare.height) / (srcRect.sizeDelta.x / srcRect.sizeDelta.y);

        img_share_preview_raw.texture = (sprShare);
        img_share_preview_raw.uvRect = new Rect(0, 0.2f, 1, uvHeight);
    }

    
    public override void OnClose()
    {
        base.OnClose();
        img_share_preview_raw.texture = null;
        UIController.Instance.uiCollection.share.Unload();
        UIController.Instance.uiCollection.btn_share.gameObject.SetActive(true);
    }

    public void OnShare()
    {
        UIController.Instance.uiCollection.share.FinishShare();
        OnClose();
    }
}
