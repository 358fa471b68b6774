/*
 * A serializable pair of purchase id strings, one per store platform, both empty by default.
 */
using System;

[Serializable]
public class SkinPurchaseIDs
{
    public string AndroidPurchaseID = "";
    public string IOSPurchaseID = "";
}
