/*
 * Decodes image bytes from a TextAsset into a texture and sets it as the main texture of this
 * object's renderer material.
 */
using UnityEngine;

public class TextureLoader : MonoBehaviour
{

  public TextAsset binary;

  public static Texture2D LoadTextureFromBytes(TextAsset binary)
  {
    Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
    tex.LoadImage(binary.bytes);
    return tex;
  }

  public void Load()
  {
    Debug.Log(gameObject, gameObject);

    Renderer rend = GetComponent<Renderer>();
    if (rend)
    {
      Texture2D tex = TextureLoader.LoadTextureFromBytes(this.binary);
      // sharedMaterial changes the material used by every renderer sharing it, not a per-object
      // copy.
      rend.sharedMaterial.mainTexture = tex;
    }
  }


}
