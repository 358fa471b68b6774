// the game's random numbers (over UnityEngine.Random)
public static class Randomizer
{
    // in [0, 1)
    public static float value
    {
        get { return UnityEngine.Random.value; }
    }

    // min inclusive, max exclusive
    public static int Range(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static float Range(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }
}
