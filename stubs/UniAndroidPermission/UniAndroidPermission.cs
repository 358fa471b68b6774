// Stand-in for UniAndroidPermission (Android runtime permissions plugin): this machine has no permission
// system, so every permission is granted and a request is allowed at once.
using System;

public enum AndroidPermission
{
    WRITE_EXTERNAL_STORAGE
}

public static class UniAndroidPermission
{
    public static bool IsPermitted(AndroidPermission permission)
    {
        return true;
    }

    public static bool ShouldShowExplanation(AndroidPermission permission)
    {
        return false;
    }

    public static void RequestPremission(AndroidPermission permission, Action onAllow, Action onDeny)
    {
        if (onAllow != null)
        {
            onAllow();
        }
    }
}
