/*
 * Each press of the configured key saves a screenshot into a screens folder under the data path.
 * Files are named from the current player's name plus a counter that restarts at 0 every session.
 */
using System.IO;
using UnityEngine;

public class Screenshotaker : MonoBehaviour
{
  private int counter;

  public int sizeFactor = 2;
  public KeyCode key = KeyCode.Z;
  string path = string.Empty;

  void Awake()
  {
    if (path == string.Empty)
    {
      path = Application.dataPath + "/screens/";
    }
    if (!System.IO.Directory.Exists(path))
    {
      Directory.CreateDirectory(path);
    }
    Debug.Log(Application.dataPath);
    this.counter = 0;
  }

  void Update()
  {
    if (Input.GetKeyDown(this.key))
    {

      var fileName = GameController.Instance.player.name + "_" + counter++ + ".png";

      Debug.Log(fileName);
      // sizeFactor multiplies the capture resolution, so the default of 2 saves an image twice the
      // screen size in each direction.
      Application.CaptureScreenshot(path + fileName, sizeFactor);
    }
  }

}
