/*
 * Scrolls the sky material's texture offset by speed each frame, and SetupSky applies a Theme's
 * texture, transparency and color. Awake caches the renderer's material instance and its shader,
 * so SetupSky can switch between that shader and an unlit transparent one. Binary texture loading
 * depends on the constant EnableBinaryTxd. While it is false, SetupSky uses theme.SkyTexture and
 * InitPrefab returns at once.
 */
using UnityEngine;

public class SkyMover : MonoBehaviour
{
    public Vector2 speed;

    private const bool EnableBinaryTxd = false;

    private Material mat;

    public bool ForceAlwaysMoving = false;

    private Shader defaultShader;
    private Shader transparentShader;

    void Awake()
    {
        mat = GetComponent<Renderer>().material;
        defaultShader = mat.shader;

        transparentShader = Shader.Find("Unlit/TransparentColor");
    }

    void Update()
    {
        Vector2 offset = mat.mainTextureOffset;
        offset += speed * Time.deltaTime;

        if (offset.x >= 1f || offset.x <= -1f)
        {
            // The offset snaps to 0 instead of keeping the leftover fraction. For example, 0.9 +
            // 0.15 = 1.05 becomes 0, not 0.05.
            offset.x = 0f;
        }
        if (offset.y >= 1f || offset.y <= -1f)
        {
            offset.y = 0f;
        }

        mat.mainTextureOffset = offset;
    }

    public void SetupSky(Theme theme)
    {
        if (!mat)
        {
            // SetupSky may be called before Awake has run, so the material and shaders are fetched
            // on demand.
            Awake();
        }

        Debug.Log(theme, theme.gameObject);

        if (!EnableBinaryTxd || theme.SkyTextureBinary == null)
        {
            mat.mainTexture = theme.SkyTexture;
        }
        else
        {
            mat.mainTexture = TextureLoader.LoadTextureFromBytes(theme.SkyTextureBinary);
        }

        mat.mainTextureOffset = Vector2.zero;
        // Vertical tiling follows the object's height-to-width ratio. A localScale of (10, 5)
        // gives a scale of (1, 0.5).
        mat.mainTextureScale = new Vector2(1f, transform.localScale.y / transform.localScale.x);

        mat.shader = theme.IsSkyTransparent ? transparentShader : defaultShader;

        // Without UseSkyColor the material keeps whatever color it already had.
        if (theme.UseSkyColor)
        {
            mat.color = theme.SkyColor;
        }
    }

    public void InitPrefab()
    {
        if (!EnableBinaryTxd)
        {
            return;
        }

        Debug.Log("unit");
        TextureLoader[] loaders = GetComponentsInChildren<TextureLoader>();
        foreach (TextureLoader l in loaders)
        {
            if (!EnableBinaryTxd)
            {
                l.enabled = false;
            }
            else
            {
                l.Load();
            }
        }
    }
}
