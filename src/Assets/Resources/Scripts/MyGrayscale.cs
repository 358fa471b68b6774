using UnityEngine;

// image effect on the camera: the picture is grey while enabled (the stand-in has no pixels to grey)
public class MyGrayscale : MonoBehaviour
{
}
