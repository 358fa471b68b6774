using UnityEngine;

// image effect on the camera: the picture is grey while enabled
public class MyGrayscale : MonoBehaviour
{
}
