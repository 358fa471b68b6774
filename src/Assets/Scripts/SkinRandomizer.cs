/*
 * Picks the next player skin. A fixed sequence from FirstSkinsIDs comes first, then weighted
 * random picks by each skin's DropWeight. Init must run before GetNextSkin: it loads saved
 * progress from PlayerPrefs and builds one randomizer over all skins plus one per rating. Extreme
 * skins join the all-skins randomizer only once hard is completed. Every drop's rating is added to
 * a history, and correctDrop uses it to force a Hard or Extreme skin after too long without one,
 * or to push one that comes too soon down to a lower rating. Save trims the history and writes it
 * back with the sequence position.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinRandomizer : MonoBehaviour
{
    public static string PLAYER_COMPLETED_HARD = "player_completed_hard";
    public static string PLAYER_COMPLETED_EXTREME = "player_completed_extreme";

    private WeightedRandomizer<Player> skinsRandomaizer;
    private WeightedRandomizer<Player> easySkinsRandomaizer;
    private WeightedRandomizer<Player> normalSkinsRandomaizer;
    private WeightedRandomizer<Player> hardSkinsRandomaizer;
    private WeightedRandomizer<Player> extremeSkinsRandomaizer;

    private List<Player> skins;

    private List<int> lastDropRatings;

    private int keepLastDropsCount = 20;

    private bool isHardCompleted = false;
    private bool isExtremeCompleted = false;

    [Space(20)]
    public bool RunTest = false;

    private int fisrtSkinIndex = 0;
    public int[] FirstSkinsIDs = new int[0];

    public float[] WinChanses;
    public int HardSkipCountMin = 5;
    public int HardSkipCountMax = 10;
    public int ExtremeSkipCountMin = 5;
    public int ExtremeSkipCountMax = 10;

    public int Runs = 10000;

    public void Init(List<Player> _skins)
    {
        // The history must be at least as long as the widest window findLastDroppedIndex is asked
        // to scan.
        if (keepLastDropsCount < HardSkipCountMax)
        {
            keepLastDropsCount = HardSkipCountMax;
        }

        if (keepLastDropsCount < ExtremeSkipCountMax)
        {
            keepLastDropsCount = ExtremeSkipCountMax;
        }

        skins = _skins;

        // Make Dictionary sets
        Dictionary<Player, float> allSkins = new Dictionary<Player, float>();
        Dictionary<Player, float> easySkins = new Dictionary<Player, float>();
        Dictionary<Player, float> normalSkins = new Dictionary<Player, float>();
        Dictionary<Player, float> hardSkins = new Dictionary<Player, float>();
        Dictionary<Player, float> extremeSkins = new Dictionary<Player, float>();

        //load data
        fisrtSkinIndex = PlayerPrefs.GetInt("SkinMachuneFirstSkinsIDsIndex", 0);

        // The saved history holds rating ints, oldest first; GetNextSkin adds new ones at the end.
        lastDropRatings = new List<int>(PlayerPrefsX.GetIntArray("skinsrandomizer_lastskins", 0, 0));

        if (lastDropRatings.Capacity < keepLastDropsCount)
        {
            lastDropRatings.Capacity = keepLastDropsCount;
        }

        isHardCompleted = PlayerPrefsX.GetBool(PLAYER_COMPLETED_HARD, false);
        isExtremeCompleted = PlayerPrefsX.GetBool(PLAYER_COMPLETED_EXTREME, false);

        for (int i = 0; i < this.skins.Count; i++)
        {
            Player skin = this.skins[i];
            switch (skin.Rating)
            {
                case SkinRating.Easy:
                    easySkins.Add(skin, skin.DropWeight);
                    break;
                case SkinRating.Normal:
                    normalSkins.Add(skin, skin.DropWeight);
                    break;
                case SkinRating.Hard:
                    hardSkins.Add(skin, skin.DropWeight);
                    break;
                case SkinRating.Extreme:
                    extremeSkins.Add(skin, skin.DropWeight);
                    break;
            }

            // Extreme skins stay in their own rating set and are left out only of the general pool
            // until hard is completed.
            if (skin.Rating == SkinRating.Extreme && !isHardCompleted)
            {
                continue;
            }

            allSkins.Add(skin, skin.DropWeight);
        }

        skinsRandomaizer = WeightedRandomizer.From(allSkins);
        easySkinsRandomaizer = WeightedRandomizer.From(easySkins);
        normalSkinsRandomaizer = WeightedRandomizer.From(normalSkins);
        hardSkinsRandomaizer = WeightedRandomizer.From(hardSkins);
        extremeSkinsRandomaizer = WeightedRandomizer.From(extremeSkins);
    }

    public void Save()
    {
        if (lastDropRatings.Count > keepLastDropsCount)
        {
            // Keeps only the newest entries. For example, 25 entries with a limit of 20 drop the
            // first 5.
            lastDropRatings.RemoveRange(0, lastDropRatings.Count - keepLastDropsCount);
        }

        PlayerPrefsX.SetIntArray("skinsrandomizer_lastskins", lastDropRatings.ToArray());

        PlayerPrefs.SetInt("SkinMachuneFirstSkinsIDsIndex", fisrtSkinIndex);

        PlayerPrefs.Save();
    }

    // Rating can be in [0;3]
    private WeightedRandomizer<Player> getRandomizer(int rating)
    {
        return getRandomizer((SkinRating)rating);
    }

    // Rating can be in [0;3]
    private WeightedRandomizer<Player> getRandomizer(SkinRating rating)
    {
        if (rating == SkinRating.Easy)
        {
            return easySkinsRandomaizer;
        }
        if (rating == SkinRating.Normal)
        {
            return normalSkinsRandomaizer;
        }
        if (rating == SkinRating.Hard)
        {
            return hardSkinsRandomaizer;
        }
        // Any other value, including one out of range, falls through to the Extreme randomizer.
        return extremeSkinsRandomaizer;
    }

    private int findLastDroppedIndex(int rating, int checkCountMax)
    {
        int lastRatingInd = -1;
        // Scans backwards over the newest checkCountMax - 1 entries. With Count 12 and
        // checkCountMax 10, i runs from 11 down to 3, and the result is the newest matching index
        // or -1.
        for (int i = lastDropRatings.Count - 1; i >= Mathf.Max(0, lastDropRatings.Count - checkCountMax + 1); --i)
        {
            if (lastDropRatings[i] == rating)
            {
                lastRatingInd = i;
                break;
            }
        }

        return lastRatingInd;
    }

    private void correctDrop(int rating, int checkCountMin, int checkCountMax, ref Player res)
    {
        WeightedRandomizer<Player> randomizer = getRandomizer(rating);

        int lastRatingInd = findLastDroppedIndex(rating, checkCountMax);

        // if such Rating never dropped before
        if (lastRatingInd < 0)
        {
            // The rating is missing from the window. Once the history has at least checkCountMax
            // entries, the pick is replaced with a skin of that rating, so one shows up within
            // that many drops; with a shorter history the pick is left as it is.
            if (lastDropRatings.Count >= checkCountMax && randomizer.IsNotEmpty)
            {
                res = randomizer.TakeOne();
            }

            // exit
            return;
        }

        // we got previous skin
        // if we got new random
        if (res != null)
        {
            // The number of drops since that rating last appeared. With Count 12 and the last one
            // at index 9, skipCount is 2.
            int skipCount = lastRatingInd >= 0 ? lastDropRatings.Count - lastRatingInd - 1 : -1;

            // if of this rating,
            if (res.Rating == (SkinRating)rating && skipCount >= 0 && skipCount < checkCountMin)
            {
                // choose the first non-empty lower rating
                for (int i = 0; i < rating; ++i)
                {
                    WeightedRandomizer<Player> skinRandomizer = getRandomizer(i);

                    if (skinRandomizer.IsNotEmpty)
                    {
                        res = skinRandomizer.TakeOne();
                        break;
                    }
                }
            }
        }
    }

    private Player getHardcodedSkin()
    {
        if (FirstSkinsIDs == null || FirstSkinsIDs.Length == 0)
        {
            return null;
        }

        Player skin = null;
        // Steps fisrtSkinIndex past IDs with no matching skin. The index also moves on after a
        // match, so the next call gets the next ID. Past the end, null is returned and random
        // picks take over.
        do
        {
            if (fisrtSkinIndex >= 0 && fisrtSkinIndex < FirstSkinsIDs.Length)
            {
                for (int i = 0; i < skins.Count; ++i)
                {
                    // The loop does not stop at a match, so if several skins share an ID, the last
                    // one wins.
                    if (skins[i].ID == FirstSkinsIDs[fisrtSkinIndex])
                    {
                        skin = skins[i];
                    }
                }
            }
            else
            {
                break;
            }

            fisrtSkinIndex++;

        } while (skin == null);

        return skin;
    }

    public Player GetNextSkin()
    {
        Player res = getHardcodedSkin();

        if (res == null)
        {
            // randomize
            res = skinsRandomaizer.TakeOne();

            // correct there
            if (!isHardCompleted)
            {
                correctDrop((int)SkinRating.Hard, HardSkipCountMin, HardSkipCountMax, ref res);
            }
            else if (!isExtremeCompleted)
            {
                correctDrop((int)SkinRating.Extreme, ExtremeSkipCountMin, ExtremeSkipCountMax, ref res);
            }
        }
        if (res != null)
        {
            // Sequence picks are also recorded, so they count toward the skip windows.
            lastDropRatings.Add((int)res.Rating);
        }
        else
        {
            Debug.LogError("No skin randomed");
        }

        return res;
    }

    public void Test()
    {

    }
}
