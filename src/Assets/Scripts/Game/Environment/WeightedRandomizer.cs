using System.Collections.Generic;

public static class WeightedRandomizer
{
    public static WeightedRandomizer<T> From<T>(Dictionary<T, float> weights)
    {
        return new WeightedRandomizer<T>(weights);
    }
}

// picks a key with a chance proportional to its weight; the weights are read at every pick
public class WeightedRandomizer<T>
{
    public Dictionary<T, float> _weights;

    public WeightedRandomizer(Dictionary<T, float> weights)
    {
        _weights = weights != null ? weights : new Dictionary<T, float>();
    }

    // true when there is something to take (a key with a positive weight)
    public bool IsNotEmpty
    {
        get { return TotalWeight() > 0f; }
    }

    public T TakeOne()
    {
        float total = TotalWeight();
        if (total <= 0f)
            return default(T);

        float pick = Randomizer.value * total;
        T last = default(T);
        foreach (var pair in _weights)
        {
            if (pair.Value <= 0f)
                continue;

            if (pick < pair.Value)
                return pair.Key;

            pick -= pair.Value;
            last = pair.Key;
        }
        return last;
    }

    float TotalWeight()
    {
        float total = 0f;
        foreach (var pair in _weights)
        {
            if (pair.Value > 0f)
                total += pair.Value;
        }
        return total;
    }
}
