using UnityEngine;

/// <summary>
/// Moves up or down in whole steps of RiseHeightStep using Rigidbody velocity, and blends between
/// colour schema entries as it travels. A negative height index means the platform is below the
/// surface and hidden.
/// </summary>
public class Platform : PlatformBase
{
			public int TargetRiseHeightIndex = 0;
			public int CurrentHeightIndex = 0;

			public float RiseHeightStep = 0.5f,

			BaseSpeed = 0.15f;

			protected bool stopRising = false;
			protected bool isRising = false;
			protected Vector3 startPos = Vector3.zero;
			protected float targetHeight;
			protected Color targetColor;
			protected Color startColor;
			protected int prevHeightIndex = 0;
			protected float colorsCountKoef;
			protected int targetIndex = 0;
			public Platform platformToStartRising;
			protected float initialHeight = 0f;

			public MusicPlatformMover musicVisualizer;

			public bool DisableMusicVisualizer;

			public Material FadedMat;
			public AudioClip[] RisedSounds;

			float t;

			public bool DebugLog;
			public bool IgnoreSpeedMultiplication;

			#region IPooledObject implementation
			/// <summary>
			/// This must run while isFadeMode is still set, because the opaque switch returns early
			/// otherwise. It also puts back the material saved before fading, ahead of the base
			/// reset.
			/// </summary>
			public override void ResetToInitialState ()
			{
						SwitchRenderModeToOpaque ();
						IsBarrier = false;

						base.ResetToInitialState ();
						Visual.transform.localScale = Vector3.one;
						isFadeMode = false;
						TargetRiseHeightIndex = 0;
						CurrentHeightIndex = 0;
						isRising = stopRising = false;
						t = targetHeight = colorsCountKoef = 0f;
						
						prevHeightIndex = 0;
						// A value of -1 means no colour step has been applied yet, so the first
						// computed index always differs from it.
						lastHeightIndex = -1;
						targetIndex = 0;
						if (rg) {
									rg.velocity = Vector3.zero;
						}
						
						UseBaseMaterial = true;
						platformToStartRising = null;
						if (!musicVisualizer)
									musicVisualizer = GetComponentInChildren<MusicPlatformMover> ();
						
						if (musicVisualizer) {
									Visual.transform.localPosition = Vector3.zero;
									musicVisualizer.enabled = false;
						}
						DisableMusicVisualizer = false;
						render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

						// Cancels a delayed StartRising of the neighbour so it cannot fire after
						// this instance is reused from the pool.
						if (startRisingCoroutine != null)
									CoroutineManager.Stop (startRisingCoroutine);
			}

			public override void Init ()
			{
						UseSharedMaterial = true;
						renderMaterial = baseMaterial;
						DontUpdateColors = false;
						base.Init ();
						_collider.isTrigger = false;
						if (CurrentHeightIndex < 0) {
									MakeTransparent ();
						}
						render.gameObject.SetActive (true);

						if (!rg)
									rg = GetComponent<Rigidbody> ();
			}
			#endregion

			protected int lastHeightIndex = -1;

			protected override void FixedUpdate ()
			{
						if (!isRising)
									return;

						// This is unsigned distance from startPos. Direction is kept separately in
						// SpeedSign.
						float height = (startPos - transform.localPosition).magnitude;
						t = height / targetHeight;

						int heightIndex = 0;
						var didFirstRise = true;

						#region calculate color
						if (targetIndex > 0 && CurrentHeightIndex == 0) {
									if (RiseOnStart) {
												// For example, targetIndex 3 and t 0.5 give
												// Floor(1.5) + 1 = 2.
												heightIndex = (int)Mathf.Floor (t * targetIndex) + 1;
									} else {
												// For example, 5 colours, prevHeightIndex 0 and t
												// 0.3 give 0 + Floor(1.2 + 1) = 2.
												heightIndex = prevHeightIndex + (int)Mathf.Floor (t * (colors.Length - 1) + 1);
									}
									if (heightIndex < colors.Length) {
												if (lastHeightIndex != heightIndex) {
															if (!RiseOnStart || heightIndex < targetIndex) {
																		startColor = getColorForHeight (heightIndex - 1);
																		targetColor = getColorForHeight (heightIndex);
																		if (DebugLog)
																					Debug.Log ("sc = " + startColor + "tcol = " + targetColor);
																		lastHeightIndex = heightIndex;
															}
												}
									} else {
												// Past the last schema colour, the colour stays
												// unchanged for this step.
												didFirstRise = false;
									}

									if (!RiseOnStart && didFirstRise) {
												// Rescales t to the position inside the current
												// colour band. With 5 colours (koef 0.25), t 0.6 and
												// heightIndex 3, this gives (0.6 - 0.5) / 0.25 =
												// 0.4.
												t = (t - colorsCountKoef * (heightIndex - 1)) / colorsCountKoef;
												Mathf.Clamp01 (t);
									}
						}
						#endregion

						if (didFirstRise) {
									if (!DontUpdateColors) {

												if (DebugLog)
															Debug.Log ("hi = " + heightIndex + "t0 = " + t);

												var finalColor = Color.Lerp (startColor, targetColor, t);
												UpdateVisual (finalColor, CurrentHeightIndex < 0 || targetIndex < 0);

									} else
												Visual.transform.localScale = Vector3.one * Mathf.Lerp (startColor.a, targetColor.a, t);
						}

						// Without stopRising the platform keeps moving past targetHeight.
						if (stopRising && height >= targetHeight) {
									isRising = false;
									rg.velocity = Vector3.zero;

									// Removes the overshoot from the last physics step. For
									// example, target 1.5, travelled 1.6 and SpeedSign 1 shift it
									// by -0.1.
									transform.localPosition += new Vector3 (0, SpeedSign * (targetHeight - height), 0);
									OnStopRising ();
						}
			}

			protected virtual void OnStopRising ()
			{
						if (RiseOnStart) {
									prevHeightIndex = targetIndex;
									stopRising = false;
									// After a rise on start, the level reached is the last colour
									// step applied.
									CurrentHeightIndex = lastHeightIndex;
						}
						RiseOnStart = false;

						// The platform has just emerged at the surface, so it continues toward any
						// positive target from there.
						if (CurrentHeightIndex < 0) {
									SwitchRenderModeToOpaque ();
									CurrentHeightIndex = 0;
									if (TargetRiseHeightIndex > 0)
												StartRising (RisingDistanceOffset);

									SfxController.PlaySound (RisedSounds, AudioSrc, interrupt: false);
						} else if (targetIndex < 0) {
									// Sinking below the surface ends by hiding the object.
									gameObject.SetActive (false);
									CurrentHeightIndex = targetIndex;
						}

						// Back at surface level, the platform returns to the shared base material.
						if (targetIndex == 0) {
									UseSharedMaterial = true;
									renderMaterial = baseMaterial;
									if (musicVisualizer)
												musicVisualizer.enabled = false;
						}
			}

			int SpeedSign;

			bool DontUpdateColors;

			Coroutine startRisingCoroutine;

			public override void StartRising (int riseOffset = 0)
			{
						// Ignored while already moving or while inactive.
						if (isRising || !IsActive)
									return;

						base.StartRising (riseOffset);
						render.gameObject.SetActive (true);

						targetIndex = TargetRiseHeightIndex;
						// A platform below the surface first comes up to level 0. OnStopRising
						// then starts the rest of the rise.
						if (CurrentHeightIndex < 0)
									targetIndex = 0;

						if (CurrentHeightIndex == targetIndex)
									return;

						lastHeightIndex = prevHeightIndex;

						// Crossing the surface, whether emerging or sinking, is six times a normal
						// step.
						float riseSpeed = CurrentHeightIndex < 0 || targetIndex < 0 ? 6f : 1f;


						// This is the width of one colour band in t. With 5 colours it is 0.25.
						colorsCountKoef = 1f / (colors.Length - 1);
						startColor = getColorForHeight (prevHeightIndex);

						startPos = transform.localPosition;

						if (targetIndex < CurrentHeightIndex) {
									riseSpeed = -riseSpeed;
									
									if (targetIndex > 0)
												targetColor = getColorForHeight (targetIndex);
									else
												targetColor = baseMaterial.color;
									targetColor.a = 0f;
						}
						
						if (RiseOnStart || targetIndex <= 0) {
									if (targetIndex == 0) {
												targetHeight = Mathf.Abs (transform.localPosition.y);
									} else {
												// For example, going from index 1 to 3 with step 0.5
												// travels 1.0.
												targetHeight = (Mathf.Abs (CurrentHeightIndex - targetIndex)) * RiseHeightStep;
									}
						} else {
									// Raise to the top of platform if higlight color index must raise couple of times appearing on platform surface before the platform raises
									targetHeight = (colors.Length) * RiseHeightStep;
						}


						if (targetIndex > 0) {
									if (prevHeightIndex == 0) {
												// Set second color in schema for next index (position could be ahead of first index with other behaviour)
												targetColor = colors [1];
									}

									if (CurrentHeightIndex == 0) {
												// Speed is proportional to targetIndex. When the
												// distance is too (RiseOnStart), travel time does
												// not depend on the target.
												riseSpeed = 0.2f * targetIndex;
												if (RiseOnStart) {
															riseSpeed *= 0.4f;
												}
									}

									render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

									cachedMaterial = null;
									cachedMaterials = null;
									// Per-instance materials keep colour changes from reaching
									// other platforms that share the material.
									UseSharedMaterial = false;
						}
						
						if (rg == null) {
									rg = gameObject.AddComponent<Rigidbody> ();
									rg.freezeRotation = true;
									rg.isKinematic = true;
									rg.useGravity = false;
						}

						SpeedSign = (int)Mathf.Sign (riseSpeed);
						if (IgnoreSpeedMultiplication)
									riseSpeed = SpeedSign;
						// Velocity runs along the parent's up axis and is scaled by player speed.
						// With IgnoreSpeedMultiplication only the sign of riseSpeed remains.
						rg.velocity = transform.parent.rotation * new Vector3 (0, GameController.Instance.player.Speed * riseSpeed * BaseSpeed, 0);

						isRising = true;
			
						if (CurrentHeightIndex < 0) {
									UseSharedMaterial = false;
									cachedMaterial = null;

									// Emerging always stops at the surface. The zero start alpha
									// makes it fade in.
									stopRising = true;
									startColor.a = 0;
									targetColor = colors [0];

									if (platformToStartRising)
												platformToStartRising.StartRising ();
						}
						
						if (targetIndex < 0) {
									// Without fade support, stopRising is false, so the sinking
									// platform does not stop at targetHeight.
									stopRising = EnvironmentController.CanFadePlatforms;

									SwitchRenderModeToFade ();

									if (GameController.Instance.Spawn.dev_disablecolliders)
												_collider.enabled = false;

									if (platformToStartRising)
												startRisingCoroutine = CoroutineManager.Create (Timer.Start (0.03f, false, delegate() {
															// This runs 0.03 s later, so it skips the neighbour
															// if this platform was deactivated in the meantime.
															if (!gameObject.activeInHierarchy)
																		return;

															platformToStartRising.StartRising ();
												
												}));
						}
						
						if (RiseOnStart)
									stopRising = true;


						if (musicVisualizer && targetIndex > 0 && !DisableMusicVisualizer) {
									musicVisualizer.enabled = true;
						}
			}


			/// <summary>
			/// Indices out of range clamp to the first or last colour. Alpha is always forced to 1.
			/// </summary>
			protected Color getColorForHeight (int height)
			{
						if (height >= colors.Length) {
									height = colors.Length - 1;
						} else if (height < 0) {
									height = 0;
						}

						Color c = colors [height];
						c.a = 1f;
						return c;
			}

			protected virtual void MakeTransparent ()
			{
						if (!render)
									render = GetComponent<Renderer> ();
						
						SwitchRenderModeToFade ();

						// With a fade material, the renderer object is hidden and given zero
						// alpha. Otherwise the visual is scaled to nothing.
						if (_fadeMat) {
									Color clr = baseMaterial.color;
									clr.a = 0f;
									render.gameObject.SetActive (false);
									UpdateVisual (clr, true);

						} else
									Visual.transform.localScale = Vector3.zero;
			}

			Material _fadeMat;
			Material _prevCurMat;
			bool isFadeMode = false;

			/// <summary>
			/// Calling this twice does nothing. The current material is saved so the opaque switch
			/// can restore it.
			/// </summary>
			protected void SwitchRenderModeToFade ()
			{

						if (isFadeMode)
									return;
						
						isFadeMode = true;
						_prevCurMat = renderMaterial;
						cachedMaterial = null;
						cachedMaterials = null;
						UseSharedMaterial = false;
						if (EnvironmentController.CanFadePlatforms) {
									// The first call stores the renderer's own material instance,
									// so later fades reuse it.
									if (!_fadeMat) {
												renderMaterial = FadedMat;
												_fadeMat = render.material;
									} else
												renderMaterial = _fadeMat;
									renderMaterial = _fadeMat;
									_fadeMat.color = baseMaterial.color;
						} else {
									// Without fade support, colours freeze and FixedUpdate scales
									// the visual by alpha instead.
									DontUpdateColors = true;
						}
						render.gameObject.SetActive (true);
						UseBaseMaterial = false;
			}

			protected void SwitchRenderModeToOpaque ()
			{
						if (!isFadeMode)
									return;
						render.gameObject.SetActive (true);
						isFadeMode = false;
						UseSharedMaterial = true;
						cachedMaterials = null;
						renderMaterial = _prevCurMat;
			}

			public override void InitInactive ()
			{
						IsActive = false;
						IsBarrier = false;
			}

			public override void Activate ()
			{
						IsActive = true;
						// Only a platform that will rise above the surface blocks the player.
						if (TargetRiseHeightIndex > 0)
									IsBarrier = true;
						StartRising ();
			}

			public override void Deactivate ()
			{
						IsBarrier = false;
						TargetRiseHeightIndex = 0;
						// isRising is cleared so StartRising's guard does not skip the return to
						// level 0.
						isRising = false;
						CurrentHeightIndex = lastHeightIndex;
						stopRising = true;
						StartRising ();
			}
}
