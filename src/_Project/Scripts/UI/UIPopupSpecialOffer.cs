/*
 * Special offer popup that builds a bulleted feature list from localized texts, shows a price and
 * starts the purchase.
 */
using UnityEngine.UI;
using SmartLocalization.Editor;
using UnityEngine;

public class UIPopupSpecialOffer : UIPopup
{
    public Text lbl_list;
    public Text[] list;
    public Text priceText;
    public Color darkenColor;

    public bool CanPopupBeShown()
    {
        Debug.Log("ERE DEBUG:" + AdsController.HasInternetConnection + " " + GameSession.Instance.SpecialOfferEnabled + " " + GameSession.IsTimeLeft + " " + GameSession.Instance.SkipExpireCounter);
         // Needs a connection, the offer not yet enabled, IsTimeLeft true and a SkipExpireCounter
         // of 4 or more.
         return AdsController.HasInternetConnection && !GameSession.Instance.SpecialOfferEnabled && GameSession.IsTimeLeft && GameSession.Instance.SkipExpireCounter >= 4;
    }


    public void SetPriceText(string buttonText)
    {
        priceText.text = buttonText;
        Debug.Log("SetPriceText " + buttonText);
    }

    void SetSpecialOfferListText()
    {
        lbl_list.text = string.Empty;
        for (int i = 0; i < list.Length; i++)
        {
            // Refreshes each source text for the loaded language before copying it, so the list
            // matches the current culture.
            list[i].GetComponent<LocalizedText>().OnChangeLanguage(SmartLocalization.LanguageManager.Instance);
            lbl_list.text += "* "+list[i].text;
            // Example: three items give "* a\n* b\n* c", with no trailing newline.
            if (i < list.Length - 1)
                lbl_list.text += "\n";
        }

        // The combined label takes the first item's font so it renders in the same per-language
        // font.
        if(list.Length > 0)
            lbl_list.font = list[0].font;
    }

    public override void Show(System.Action callback = null)
    {
        base.Show(callback);
        SetSpecialOfferListText();
    }

    public void OnBuySpecialOfferClick()
    {
        PurchaseController.Instance.BuySpecialOffer();
    }
}
