using UnityEngine;

// the look of a skin's world: lamps, sky, obstacles and background objects (ThemePlane/ThemeSpace place the
// background objects for each running direction)
public class Theme : MonoBehaviour
{
	public GameObject Lamp;
	public bool DisableLamp;

	[Space(10)]
	public Texture SkyTexture;
	public TextAsset SkyTextureBinary;
	public GameObject SkyPrefab;
	public Vector2 SkySpeed;
	public Vector3 SkyScale;
	public bool SkyStopOnPlayerStand;
	public bool IsSkyTransparent;
	public bool UseSkyColor;
	public Color SkyColor = Color.white;
	public bool DisableDayShadows;

	[Space(10)]
	public GameObject ObstacleVisual;
	public bool KeepObstacleDefaultColors;
	public bool rotateObstacle;

	[Space(10)]
	public GameObject[] backgroundObjects;
	public int bgObjectDistanceMin = 10;
	public int bgObjectDistanceMax = 20;
	public int bgObjectsMaxCount = 10;
	public int OverrideSpawnRowsCount;

	int lastBackgroundIndex = -1;

	// a random background prefab, not the same one twice in a row when there is a choice
	public GameObject GetBackground()
	{
		if (backgroundObjects == null || backgroundObjects.Length == 0)
		{
			return null;
		}
		int index = Randomizer.Range(0, backgroundObjects.Length);
		if (index == lastBackgroundIndex && backgroundObjects.Length > 1)
		{
			index = (index + 1) % backgroundObjects.Length;
		}
		lastBackgroundIndex = index;
		return backgroundObjects[index];
	}

	// offset of a background object from the row it is spawned at (in the row's rotation); a plain theme knows
	// no layout, so the object stands at the row
	public virtual Vector3 GetBgObjectPosOffset(Vector3 Direction, Vector3 DirRotationEuler)
	{
		return Vector3.zero;
	}
}
