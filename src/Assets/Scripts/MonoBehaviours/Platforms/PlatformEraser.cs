/*
 * A platform that scrolls its texture and, while the player stays inside its trigger, calls
 * Player.Erase with EraseingSpeed scaled by the fixed time step. The static skip flag lets only
 * the first eraser whose Update runs in a frame advance the offset. LateUpdate clears it.
 */
using UnityEngine;

public class PlatformEraser : PlatformBase
{
    public static float MaxEraseValue = 0.5f;
    public float EraseingSpeed = 1;
    public Vector2 TileSpeed;
    private static bool skip;

    public override void Init()
    {
        base.Init();
        platformLight.enabled = lightsEnabled;
    }
    void Update()
    {
        if (skip)
            return;
        skip = true;
        var offset = renderMaterial.mainTextureOffset + TileSpeed * Time.deltaTime;
        // Mathf.Repeat wraps each offset into [0, 1); for example, 1.25 becomes 0.25, so the value
        // never grows without bound.
        offset.x = Mathf.Repeat(offset.x, 1);
        offset.y = Mathf.Repeat(offset.y, 1);
        renderMaterial.mainTextureOffset = offset;
    }
    void LateUpdate()
    {
        skip = false;
    }
    void OnTriggerStay(Collider coll)
    {
        if (coll.tag == Tags.PLAYER)
        {
            var player = coll.GetComponent<Player>();
            player.Erase(EraseingSpeed * Time.fixedDeltaTime);
        }
    }
}
