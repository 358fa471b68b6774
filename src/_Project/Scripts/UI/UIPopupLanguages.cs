/*
 * Language picker popup. Show loads every localization font and gives each button label the font
 * for the language named by its parent object, with the btn_ prefix removed; closing unloads the
 * fonts again. Picking a different language switches the culture, saves the code to PlayerPrefs,
 * reschedules the local notification and logs an event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupLanguages : UIPopup
{
    public GameObject btnsContriner;

    public override void Show(Action onClose)
    {
        base.Show(onClose);

        FontsLocalization.Instance.LoadAll();

        var texts = btnsContriner.GetComponentsInChildren<Text>();
        foreach (var text in texts)
        {
            text.font = FontsLocalization.GetFontForLang(text.transform.parent.name.Replace("btn_" , string.Empty));
        }

    }

    public void OnLanguageChangeClick(string lang)
    {
        if (lang == SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
            return;
        SmartLocalization.LanguageManager.Instance.ChangeLanguage(lang);
        PlayerPrefs.SetString("UILangualgeCode", lang);
        PlayerPrefs.Save();
        GameSession.Instance.ScheduleLocalNotification();

        
        AnalyticsController.LogEvent("Language change", new Dictionary<string, string>{
            {"Language",lang},
        });
    }

    public override void OnClose()
    {
        base.OnClose();
        FontsLocalization.Instance.UnloadAll();
    }
}
