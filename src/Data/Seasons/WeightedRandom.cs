using System;
using System.Collections.Generic;

namespace Data.Seasons
{
    /// <summary>
    /// Picks a key at random with a chance in proportion to its weight. Weights of 0 or less are
    /// never picked; if no weight is positive every key is equally likely.
    /// </summary>
    public class WeightedRandom<T>
    {
        private readonly List<T> _keys = new List<T>();
        private readonly List<float> _weights = new List<float>();
        private readonly float _total;

        public WeightedRandom(IDictionary<T, float> weights)
        {
            foreach (var pair in weights)
            {
                _keys.Add(pair.Key);
                _weights.Add(Math.Max(0f, pair.Value));
                _total += Math.Max(0f, pair.Value);
            }
        }

        public T GetRandom()
        {
            if (_keys.Count == 0)
            {
                throw new InvalidOperationException("no keys to pick from");
            }
            if (_total <= 0f)
            {
                return _keys[UnityEngine.Random.Range(0, _keys.Count)];
            }

            float roll = UnityEngine.Random.Range(0f, _total);
            for (int i = 0; i < _keys.Count; i++)
            {
                if (roll < _weights[i])
                {
                    return _keys[i];
                }
                roll -= _weights[i];
            }
            // The roll can equal the total: the last key with a weight takes it.
            for (int i = _keys.Count - 1; i >= 0; i--)
            {
                if (_weights[i] > 0f)
                {
                    return _keys[i];
                }
            }
            return _keys[_keys.Count - 1];
        }
    }
}
