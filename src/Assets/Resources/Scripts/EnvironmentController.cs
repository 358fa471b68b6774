/*
 * Sets up the scene's look for the player's chosen environment: sky, suns, platform lighting,
 * weather, color correction, ambient light and camera background. SwitchEnvironment reads settings
 * from gameController.player and its theme, then swaps or builds the sky and turns on the sun for
 * the environment type. It then calls ChangeWeather, ChangeColorCorrection and
 * ApplyGraphicsQuality in that order. ShowGameEnv and HideGameEnv later turn these effects on and
 * off without rebuilding them, using the state SwitchEnvironment left in currentWeatherEffect,
 * Sky, _isSkyEnabled and NightMode. Awake must run first to capture the default sky and the
 * starting camera color.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class EnvironmentController : MonoBehaviour
{
	/// <summary>
	/// Copied from the player in SwitchEnvironment and read again by ShowGameEnv to choose the
	/// ambient settings.
	/// </summary>
	public static bool NightMode;
	public static bool CanFadePlatforms;

	public GameController gameController;

	public GameObject EnvEffectsContainer;

	/// <summary>
	/// The scene's own sky, captured in Awake. It is only hidden, never destroyed, so it can be
	/// used again when a theme has no sky prefab.
	/// </summary>
	SkyMover DefaultSky;
	public SkyMover SkyMover;
	/// <summary>
	/// Set only while a theme's sky prefab is in use. The movement methods then act on every mover
	/// in it instead of on SkyMover alone.
	/// </summary>
	SkyMover[] SkyMovers;

	[System.NonSerialized]
	public GameObject Sky;

	public Light Sun;
	public Light SunsetSun, MoonSun, RainSun, UnderwaterSun;

	public Color AmbienColorDay;
	public Color AmbienColorNight;

	// color corrections
	public MyColorCorrection myColorCor;
	public MyGrayscale myGreyscale;
	public SepiaTone mySepia;

	[System.NonSerialized]
	public Theme theme;

	public Color CameraBgColorIngame;
	/// <summary>
	/// The camera color at Awake, used in place of the player's CameraBackground when that is
	/// exactly black.
	/// </summary>
	Color nightCameraBgColor;

	bool _isSkyEnabled;
	public bool IsSkyEnabled
	{
		get { return _isSkyEnabled; }
	}

	/// <summary>
	/// Set to 0 for night or 1 for day, then overwritten with 2 when ChangeColorCorrection applies
	/// sepia.
	/// </summary>
	public static int ObstaclesColorShemaIndex;

	void Awake()
	{
		nightCameraBgColor = Camera.main.backgroundColor;
		DefaultSky = SkyMover;
		Sky = SkyMover.gameObject;
		SkyMovers = null;
	}

	public void EnableSkyMovement()
	{
		if (this.SkyMovers != null)
		{
			for (int i = 0; i < this.SkyMovers.Length; i++)
			{
				this.SkyMovers[i].enabled = true;
			}
		}
		else if (this.SkyMover)
		{
			this.SkyMover.enabled = true;
		}
	}

	public void DisableSkyMovement()
	{
		if (this.SkyMovers != null)
		{
			for (int i = 0; i < this.SkyMovers.Length; i++)
			{
				// Movers flagged ForceAlwaysMoving stay enabled even when movement is disabled.
				this.SkyMovers[i].enabled = this.SkyMovers[i].ForceAlwaysMoving;
			}
		}
		else if (this.SkyMover)
		{
			this.SkyMover.enabled = this.SkyMover.ForceAlwaysMoving;
		}
	}

	public void SwitchEnvironment()
	{
		gameController.player.SwitchVisualMode(false, false);
		NightMode = gameController.player.NightMode;
		ObstaclesColorShemaIndex = NightMode ? 0 : 1;
		// For example, a player CameraBackground of Color.black gives the color captured in Awake,
		// while any other color is used as is.
		Color cameraBackground = gameController.player.CameraBackground == Color.black ? nightCameraBgColor : gameController.player.CameraBackground;
		Camera.main.backgroundColor = this.CameraBgColorIngame = cameraBackground;
		theme = gameController.player.theme;

		if (theme)
		{
			if (theme.SkyTexture || theme.SkyTextureBinary || theme.SkyPrefab)
			{
				// If SkyMover is not the default sky, the current sky is an earlier prefab
				// instance, so it is destroyed. The default sky is only deactivated.
				if (this.SkyMover.GetInstanceID() != DefaultSky.GetInstanceID())
				{
					Destroy(Sky);
				}
				else
				{
					Sky.SetActive(false);
				}

				if (theme.SkyPrefab)
				{
					Transform t = Instantiate(theme.SkyPrefab.gameObject).transform;
					Sky = t.gameObject;

					// When the prefab has movers, the first one becomes SkyMover, and InitPrefab
					// is called on it below.
					this.SkyMovers = t.GetComponentsInChildren<SkyMover>();

					if (this.SkyMovers != null && this.SkyMovers.Length > 0)
					{
						this.SkyMover = this.SkyMovers[0];
					}

					// Parenting to the camera with zero local offset and rotation keeps the sky
					// fixed in view as the camera moves.
					t.SetParent(Camera.main.transform);
					t.localPosition = Vector3.zero;
					t.localRotation = Quaternion.identity;
					SkyMover.InitPrefab();

				}
				else
				{
					this.SkyMover = DefaultSky;
					Sky = DefaultSky.gameObject;
					this.SkyMovers = null;
					SkyMover.speed = theme.SkySpeed;
					// A zero SkyScale means the theme gave no scale, so the fallback of 32 by 43
					// by 1 is used.
					if (theme.SkyScale != Vector3.zero)
					{
						SkyMover.transform.localScale = theme.SkyScale;
					}
					else
					{
						SkyMover.transform.localScale = new Vector3(32.0f, 43.0f, 1.0f);
					}

					SkyMover.SetupSky(theme);
				}

				if (theme.SkyStopOnPlayerStand)
				{
					DisableSkyMovement();
				}
				else
				{
					EnableSkyMovement();
				}

				Sky.gameObject.SetActive(true);
				this._isSkyEnabled = true;
			}
			else
			{
				Sky.SetActive(false);
				this._isSkyEnabled = false;
			}
		}
		else
		{
			Sky.SetActive(false);
			this._isSkyEnabled = false;
		}

		gameController.Spawn.platformPrefab = (NightMode ? gameController.Spawn.platformPrefabNight : gameController.Spawn.platformPrefabDay).GetComponent<Platform>();
		Sun.shadows = LightShadows.Hard;

		// Each environment check below changes the night platform prefab's light. Only the Day
		// branch keeps Sun or RainSun active; every other type turns both off.
		if (gameController.player.env == EnvironmentType.Default)
		{
			gameController.Spawn.platformPrefabNight.platformLight.intensity = 1.5f;
			gameController.Spawn.platformPrefabNight.MaxLightIntencity = 2.25f;
			gameController.Spawn.platformPrefabNight.startColorWhite = NightMode;
		}

		if (gameController.player.env == EnvironmentType.Day)
		{
			// Rain is detected from the weather prefab's name prefix, and it swaps the normal sun
			// for RainSun.
			if (gameController.player.WeatherEffectPrefab && gameController.player.WeatherEffectPrefab.name.StartsWith("Rain"))
			{
				Sun.gameObject.SetActive(false);
				RainSun.gameObject.SetActive(true);
			}
			else
			{
				RainSun.gameObject.SetActive(false);
				Sun.gameObject.SetActive(true);
				Sun.shadows = theme && theme.DisableDayShadows ? LightShadows.None : LightShadows.Hard;
			}
		}
		else
		{
			Sun.gameObject.SetActive(false);
			RainSun.gameObject.SetActive(false);
		}

		if (gameController.player.env == EnvironmentType.Sunset)
		{
			SunsetSun.gameObject.SetActive(true);
			gameController.Spawn.platformPrefabNight.platformLight.intensity = 1.2f;
			gameController.Spawn.platformPrefabNight.MaxLightIntencity = 2.0f;
			gameController.Spawn.platformPrefabNight.startColorWhite = true;
		}
		else
		{
			SunsetSun.gameObject.SetActive(false);
		}

		if (gameController.player.env == EnvironmentType.Moon)
		{
			MoonSun.gameObject.SetActive(true);
			gameController.Spawn.platformPrefabNight.platformLight.intensity = 0.4f;
			gameController.Spawn.platformPrefabNight.MaxLightIntencity = 1.5f;
			gameController.Spawn.platformPrefabNight.startColorWhite = false;
		}
		else
		{
			MoonSun.gameObject.SetActive(false);
		}

		if (gameController.player.env == EnvironmentType.Underwater)
		{
			UnderwaterSun.gameObject.SetActive(true);
			gameController.Spawn.platformPrefabNight.startColorWhite = false;
		}
		else
		{
			UnderwaterSun.gameObject.SetActive(false);
		}


		// Weather is set up before color correction, so a sepia setting overrides the obstacle
		// color scheme chosen above.
		ChangeWeather();
		ChangeColorCorrection();
		RenderSettings.ambientIntensity = NightMode ? 2.2f : 1.1f;
		RenderSettings.ambientSkyColor = NightMode ? AmbienColorNight : AmbienColorDay;


		ApplyGraphicsQuality();
	}

	public void ApplyGraphicsQuality()
	{
		// The only effect here is to turn off platform fading.
		CanFadePlatforms = false;
	}

	void ChangeColorCorrection()
	{
		// All three effects are turned off first, so at most one of them is enabled afterwards.
		myColorCor.enabled = false;
		myGreyscale.enabled = false;
		mySepia.enabled = false;
		if (gameController.player.ColorCorrection != ColorCorrectionType.None)
		{
			if (gameController.player.ColorCorrection == ColorCorrectionType.Custom)
			{
				myColorCor.enabled = true;
				myColorCor.color = gameController.player.ColorCorrectionColor;
				myColorCor.Init();
			}

			if (gameController.player.ColorCorrection == ColorCorrectionType.BW)
			{
				myGreyscale.enabled = true;
			}

			if (gameController.player.ColorCorrection == ColorCorrectionType.Sepia)
			{
				mySepia.enabled = true;
				ObstaclesColorShemaIndex = 2;
			}
		}
	}

	WeatherEffect currentWeatherEffect;

	public WeatherEffect CurrentWeatherEffect
	{
		get { return this.currentWeatherEffect; }
	}

	void ChangeWeather()
	{
		// Any earlier effect is removed first, so at most one weather instance exists.
		RemoveWeather();

		Player player = gameController.player;
		if (player.WeatherEffectPrefab != null)
		{

			this.currentWeatherEffect = Instantiate(player.WeatherEffectPrefab);
			// The new effect starts muted or audible to match the current sound setting.
			this.currentWeatherEffect.Mute(!SfxController.Instance.SoundOn);

			player.WeatherEffect = this.currentWeatherEffect;

			this.currentWeatherEffect.gameObject.SetActive(true);

			// The effect follows either the camera or the player, depending on its AssignToCamera
			// flag.
			if (this.currentWeatherEffect.AssignToCamera)
			{
				this.currentWeatherEffect.transform.SetParent(gameController.mainCamera.transform);
			}
			else
			{
				this.currentWeatherEffect.transform.SetParent(player.transform);
			}
		}
	}

	public void ShowGameEnv()
	{
		EnvEffectsContainer.SetActive(true);

		// Reuses the color set on myColorCor by ChangeColorCorrection and only calls Init again.
		if (gameController.player.ColorCorrection == ColorCorrectionType.Custom)
		{
			myColorCor.enabled = true;
			myColorCor.Init();
		}
		myGreyscale.enabled = gameController.player.ColorCorrection == ColorCorrectionType.BW;
		mySepia.enabled = gameController.player.ColorCorrection == ColorCorrectionType.Sepia;

		if (this.currentWeatherEffect)
		{
			this.currentWeatherEffect.gameObject.SetActive(true);
			this.currentWeatherEffect.Reset();
		}

		// The sky is shown only if the last SwitchEnvironment enabled it.
		if (this.IsSkyEnabled)
		{
			Sky.SetActive(true);
		}

		RenderSettings.ambientIntensity = NightMode ? 2.2f : 1.1f;
		RenderSettings.ambientSkyColor = NightMode ? AmbienColorNight : AmbienColorDay;
		Color cameraBackground = gameController.player.CameraBackground == Color.black ? nightCameraBgColor : gameController.player.CameraBackground;
		Camera.main.backgroundColor = this.CameraBgColorIngame = cameraBackground;
	}

	public void HideGameEnv()
	{
		EnvEffectsContainer.SetActive(false);

		myColorCor.enabled = false;
		myGreyscale.enabled = false;
		mySepia.enabled = false;

		if (this.currentWeatherEffect)
		{
			this.currentWeatherEffect.gameObject.SetActive(false);
		}

		// Ambient light goes back to the day values. The camera background is left as it was.
		RenderSettings.ambientIntensity = 1.1f;
		RenderSettings.ambientSkyColor = AmbienColorDay;
	}

	public void RemoveWeather()
	{
		if (this.currentWeatherEffect != null)
		{
			Destroy(this.currentWeatherEffect.gameObject);
			// Also clears the player's reference, so it does not point at the destroyed effect.
			gameController.player.WeatherEffect = null;
			this.currentWeatherEffect = null;
		}
	}
}
