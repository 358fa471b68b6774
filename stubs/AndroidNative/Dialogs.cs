// Stand-in for Stans Assets Android Native (native Android dialogs): a dialog stays open, kept in a list,
// until the host answers it (BaseAndroidPopup.AnswerNewest, the example's `answer yes|no`); the answer
// raises its ActionComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AndroidDialogResult
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED
}

public abstract class BaseAndroidPopup
{
    static List<BaseAndroidPopup> open = new List<BaseAndroidPopup>();

    public string title;
    public string message;
    public string[] buttons;

    protected void Show(string title, string message, params string[] buttons)
    {
        this.title = title;
        this.message = message;
        this.buttons = buttons;
        open.Add(this);
        Debug.Log("Dialog: " + title + " | " + message + " [" + string.Join(" / ", buttons) + "]");
    }

    protected abstract void OnAnswer(bool yes);

    // host: the dialogs on the screen, oldest first
    public static IList<BaseAndroidPopup> Open
    {
        get { return open; }
    }

    // host: the user answers the newest open dialog with its first (yes) or last (no) button;
    // false when no dialog is open
    public static bool AnswerNewest(bool yes)
    {
        if (open.Count == 0)
        {
            return false;
        }
        BaseAndroidPopup popup = open[open.Count - 1];
        open.RemoveAt(open.Count - 1);
        Debug.Log("Dialog answered " + (yes ? "yes" : "no") + ": " + popup.title);
        popup.OnAnswer(yes);
        return true;
    }
}

public class AndroidMessage : BaseAndroidPopup
{
    public event Action ActionComplete;

    public static AndroidMessage Create(string title, string message)
    {
        return Create(title, message, "Ok");
    }

    public static AndroidMessage Create(string title, string message, string ok)
    {
        var popup = new AndroidMessage();
        popup.Show(title, message, ok);
        return popup;
    }

    protected override void OnAnswer(bool yes)
    {
        if (ActionComplete != null)
        {
            ActionComplete();
        }
    }
}

public class AndroidDialog : BaseAndroidPopup
{
    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidDialog Create(string title, string message, string yes, string no)
    {
        var popup = new AndroidDialog();
        popup.Show(title, message, yes, no);
        return popup;
    }

    protected override void OnAnswer(bool yes)
    {
        if (ActionComplete != null)
        {
            ActionComplete(yes ? AndroidDialogResult.YES : AndroidDialogResult.NO);
        }
    }
}

public class AndroidRateUsPopUp : BaseAndroidPopup
{
    public event Action<AndroidDialogResult> ActionComplete;

    public string url;

    public static AndroidRateUsPopUp Create(string title, string message, string url)
    {
        var popup = new AndroidRateUsPopUp();
        popup.url = url;
        popup.Show(title, message, "Rate", "Remind me later", "No, thanks");
        return popup;
    }

    // yes rates (the store page opens), no declines
    protected override void OnAnswer(bool yes)
    {
        if (yes)
        {
            Application.OpenURL(url);
        }
        if (ActionComplete != null)
        {
            // Only RATED or DECLINED is raised here, because AnswerNewest cannot pick the middle
            // button; on a device that button answers REMIND.
            ActionComplete(yes ? AndroidDialogResult.RATED : AndroidDialogResult.DECLINED);
        }
    }
}

public static class AN_PoupsProxy
{
    public static void showMessage(string title, string message)
    {
        AndroidMessage.Create(title, message);
    }
}
