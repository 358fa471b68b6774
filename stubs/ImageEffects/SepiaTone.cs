// Stand-in for Unity Standard Assets image effects: SepiaTone, a camera effect component switched on and
// off with enabled; there are no pixels to tint here.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class SepiaTone : MonoBehaviour
    {
    }
}
