/*
 * An extension that lets a Transform switch its GameObject on or off.
 */
using UnityEngine;

namespace Utils
{
    public static class TransformExtensions
    {
        public static void SetActive(this Transform transform, bool value)
        {
            transform.gameObject.SetActive(value);
        }
    }
}
