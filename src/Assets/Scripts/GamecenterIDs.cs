/*
 * A serializable holder of one string field, AndroidId, with no behaviour.
 */
using System;

[Serializable]
public class GamecenterIDs
{
    public string AndroidId;
}
