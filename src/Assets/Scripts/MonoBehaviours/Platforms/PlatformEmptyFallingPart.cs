/*
 * Animates the visible piece of an empty platform dropping away or, with Reverse, rising into
 * place. Setting IsFalling to true activates the object and enables the component; when fading is
 * allowed it also swaps in a transparent material. Update then moves the piece vertically at Speed
 * and either fades its alpha or shrinks its scale at FadeSpeed. A normal fall ends at zero alpha
 * or scale, or when the piece leaves view, by deactivating the object. A reverse rise ends once
 * local y reaches zero, with full alpha restored. Reset puts the piece into the start state for
 * either mode.
 */
using Utils;
using UnityEngine;

public class PlatformEmptyFallingPart : MonoBehaviour
{
    Material _defaultMat;
    Material _fadeMat;
    Material _spriteMat;

    private bool IsFadeMode;
    Renderer render;
    Renderer sprite;
    public bool Fade;
    public Material FadedMat;
    public float FadeSpeed;
    public float Speed = 10f;
    private bool _isFalling;
    public bool IsFalling
    {
        get { return _isFalling; }
        set
        {
            _isFalling = value;
            // Fade is read from EnvironmentController again on every set, so the setting in force
            // at that moment wins.
            Fade = EnvironmentController.CanFadePlatforms;
            if (Fade && _isFalling)
            {
                SwitchRenderModeToFade();
            }
            // Setting true activates the object. Setting false leaves the active state alone but
            // disables the component, so Update stops.
            if (_isFalling) gameObject.SetActive(_isFalling);
            enabled = _isFalling;
        }
    }
    public bool Reverse;
    public Transform Marker;

    /// <summary>
    /// Also, set as initial state
    /// </summary>
    public void Reset()
    {
        Fade = EnvironmentController.CanFadePlatforms;
        IsFalling = false;
        // Without Reverse, the piece sits at the origin at full scale and is opaque. With Reverse,
        // it waits 6 units below and hidden, at zero alpha when fading or zero scale otherwise,
        // and stays inactive until IsFalling is set.
        if (!Reverse)
        {
            SwitchRenderModeToOpaque();
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }
        else
        {
            if (Fade)
            {
                SwitchRenderModeToFade();
                var fadeClr = _fadeMat.color;
                fadeClr.a = 0f;
                _fadeMat.color = fadeClr;
                if (_spriteMat != null)
                {
                    var clr = _spriteMat.color;
                    clr.a = 0f;
                    _spriteMat.color = clr;
                }
            }
            transform.localScale = Fade ? Vector3.one : Vector3.zero;
            transform.localPosition = Vector3.down * 6f;
            gameObject.SetActive(false);
        }
    }
    void Update()
    {
        if (IsFalling)
        {
            // The step is negated for Reverse so the piece climbs instead. Example: Speed 10 over
            // a 0.02 s frame moves it 0.2 units.
            transform.localPosition += Vector3.down * Speed * Time.deltaTime * (Reverse ? -1 : 1);
            if (Fade)
            {
                var clr = _fadeMat.color;
                if (!Reverse)
                {
                    // Example: with FadeSpeed 2, alpha falls from 1 to 0 in 0.5 s, and the piece
                    // is then switched off.
                    clr.a -= FadeSpeed * Time.deltaTime;
                    if (clr.a <= 0)
                    {
                        clr.a = 0f;
                        IsFalling = false;
                        gameObject.SetActive(false);
                    }
                }
                else
                {
                    clr.a += FadeSpeed * Time.deltaTime;
                    if (clr.a >= 1f)
                    {
                        clr.a = 1f;
                    }
                }
                if (_spriteMat != null)
                {
                    // The marker sprite copies the body's alpha so both fade together.
                    var sprClr = sprite.sharedMaterial.color;
                    sprClr.a = clr.a;
                    _spriteMat.color = sprClr;
                }
                _fadeMat.color = clr;
            }
            else
            {
                var scale = transform.localScale;
                if (!Reverse)
                {
                    // All three axes shrink equally, so checking x alone is enough to detect the
                    // end.
                    scale -= Vector3.one * FadeSpeed * Time.deltaTime;
                    if (scale.x <= 0)
                    {
                        scale = Vector3.zero;
                        IsFalling = false;
                        gameObject.SetActive(false);
                    }
                }
                else
                {
                    scale += Vector3.one * FadeSpeed * Time.deltaTime;
                    if (scale.x >= 1f)
                    {
                        scale = Vector3.one;
                    }
                }
                transform.localScale = scale;
            }


            if (Reverse)
            {

                // A reverse run ends when local y reaches 0. The position is clamped, and alpha is
                // forced to 1 in case the fade-in has not finished.
                if (transform.localPosition.y >= 0)
                {
                    IsFalling = false;
                    var position = transform.localPosition;
                    position.y = 0;
                    transform.localPosition = position;
                    if (Fade)
                    {
                        var fadeClr = _fadeMat.color;
                        fadeClr.a = 1f;
                        _fadeMat.color = fadeClr;
                        if (_spriteMat != null)
                        {
                            var clr = _spriteMat.color;
                            clr.a = 1f;
                            _spriteMat.color = clr;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// The first call caches the renderer and the marker's renderer, and keeps the original
    /// sharedMaterial as _defaultMat. FadedMat is then assigned and read back through
    /// render.material, which gives a per-renderer instance, so fading this piece leaves other
    /// renderers alone. Copying the default colour keeps the hue across the switch.
    /// </summary>
    protected void SwitchRenderModeToFade()
    {
        if (IsFadeMode)
            return;
        if (!render)
        {
            render = GetComponent<Renderer>();
            if (Marker != null)
            {
                sprite = Marker.GetComponent<Renderer>();
            }
        }
        if (_defaultMat == null)
        {
            _defaultMat = render.sharedMaterial;
        }
        if (_fadeMat == null)
        {
            if (sprite != null)
            {
                _spriteMat = sprite.material;
            }
            render.material = FadedMat;
            _fadeMat = render.material;
        }
        else
        {
            render.material = _fadeMat;
        }
        _fadeMat.color = _defaultMat.color;
        IsFadeMode = true;
    }

    /// <summary>
    /// This is a no-op unless the piece is in fade mode. It restores the cached default material
    /// and sets the sprite's alpha back to 1.
    /// </summary>
    protected void SwitchRenderModeToOpaque()
    {
        if (!IsFadeMode)
            return;

        render.material = _defaultMat;
        if (_spriteMat != null)
        {
            var clr = _spriteMat.color;
            clr.a = 1f;
            _spriteMat.color = clr;
        }
        IsFadeMode = false;
    }
    void OnBecameInvisible()
    {
        // A normally falling piece that leaves view is switched off at once, without waiting for
        // the fade or shrink to finish.
        if (IsFalling && !Reverse)
        {
            gameObject.SetActive(false);
        }
    }
}
