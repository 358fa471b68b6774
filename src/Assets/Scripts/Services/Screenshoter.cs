/*
 * Copies one rendered camera frame into a RenderTexture and then stops. OnRenderImage copies the
 * source and passes it on unchanged, disables the component and raises IsReady. Init releases the
 * texture and clears the flag; re-enabling the component captures again.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Screenshoter : MonoBehaviour
{

  [HideInInspector]
  public RenderTexture screenshot;
  public bool IsReady = false;

  void Awake()
  {
    Init();
  }

  void OnRenderImage(RenderTexture source, RenderTexture destination)
  {
    TakeScreenshot(source);
    Graphics.Blit(source, destination);
  }

  public void TakeScreenshot(RenderTexture source)
  {
    if (source == null)
    {
      Debug.Log("src is null");
      return;
    }

    // The texture is created once from the first source's size and format, and reused until Init
    // releases it.
    if (screenshot == null)
      screenshot = new RenderTexture(source.width, source.height, 0, source.format);


    Graphics.Blit(source, screenshot);

    // Disabling stops further OnRenderImage calls, so only the first frame after enabling is kept.
    enabled = false;
    IsReady = true;
  }


  public void Reset()
  {
    IsReady = false;
  }

  public void Init()
  {
    if (screenshot)
    {
      screenshot.Release();
    }
    screenshot = null;
    IsReady = false;
  }
}
