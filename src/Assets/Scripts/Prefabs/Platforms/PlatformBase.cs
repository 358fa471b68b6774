/*
 * Base component for pooled track platforms. Awake caches the collider, renderer, light and visual
 * once. Init links the platform to its parent PlatformsRow, applies an optional theme visual, sets
 * colour, light and emission from the chosen ColorSchema and night mode, and may flip it for a
 * turn-up. ResetToInitialState clears links, materials and flags and disables the component, which
 * runs again only once StartRising re-enables it and starts the turn-up that FixedUpdate animates.
 * Neighbour properties find platforms by column in the same or adjacent rows.
 */
using UnityEngine;

/// <summary>
/// One palette; Init copies the colors of the schema chosen by ColorSchemaIndex into
/// PlatformBase.colors and applies only its first entry.
/// </summary>
[System.Serializable]
public class ColorSchema
{
			public Color[] colors;
}

public class PlatformBase : MonoBehaviour, IPooledObject {
			public AudioSource AudioSrc;
			public bool CanCoinBeSpawnedOn = false;
			public bool NeedsSimplePlatform = false;

			public Vector3 spawnOffest = Vector3.zero;

			#region basic color settings

			public Material baseMaterial, emissionMaterial;


			public PlatformsRow parentRow;
			protected int RisingDistanceOffset;
			public int Col;

			public bool StartRisingOnBecameVisible;

			public float BaseLightIntencity = 2.4f,
			MaxLightIntencity = 10f;

			public bool startColorWhite;

			/// <summary>
			/// Filled by Init from ColorSchemas at runtime rather than saved with the object.
			/// </summary>
			[System.NonSerialized]
			public Color[] colors;

			public ColorSchema[] ColorSchemas;

			public int ColorSchemaIndex = 0;

			public bool RiseOnStart;

			public Color editorColor = Color.black;

			[SerializeField]
			bool _isBarrier = false;

			public bool IsBarrier { 
						get {
									return _isBarrier;
						}
						set {
									_isBarrier = value;
						}
			}

			protected Collider _collider;

			public Collider PlatfromCollider {
						get {
									return _collider;
						}
			}

			public bool lightsEnabled = true;
			public bool emissionEnabled = true;

			public bool IsPaired;
			public PlatformBase pair;
			public Vector2 pairPosInBlock = new Vector2 (-2, -2);

			protected Rigidbody rg;
			protected Renderer render;
			public Light platformLight;

			/// <summary>
			/// Tracks whether the collected materials currently use an emissive shader, so
			/// UpdateVisual swaps shaders only when the wanted state changes.
			/// </summary>
			protected bool isMaterialEmissionEnabled = false;

			#endregion

			public PlatformBase debug_prev,
			debug_next,
			debug_left,
			debug_rigt;

			public bool StartWithRisedVisual;

			/// <summary>
			/// Same column in the next row; Col is not bounds-checked, so the next row must have at
			/// least Col + 1 entries.
			/// </summary>
			public PlatformBase NextPlatform {
						get {
									if (parentRow && parentRow.nextRow) {
												var next = parentRow.nextRow.Platforms [Col];
												if (next)
															return next.GetComponent<PlatformBase> ();
									}
									return null;
						}
			}

			public PlatformBase PreviousPlatform {
						get {
									if (parentRow && parentRow.prevRow) {
												var prev = parentRow.prevRow.Platforms [Col];
												if (prev)
															return prev.GetComponent<PlatformBase> ();
									}
									return null;
						}
			}

			/// <summary>
			/// By the code, Left is the higher column index (Col + 1) and Right the lower; both
			/// return null at a row edge or without a row.
			/// </summary>
			public PlatformBase LeftPlatform {
						get {
									if (parentRow && parentRow) {
												if (Col < parentRow.Platforms.Length - 1) {
															return parentRow.Platforms [Col + 1];
												}
									}
									return null;
						}
			}
			public PlatformBase RightPlatform {
						get {
									if (parentRow && parentRow) {
												if (Col >= 1) {
															return parentRow.Platforms [Col - 1];
												}
									}
									return null;
						}
			}

			public bool isTriggeredByPlayer;

			public bool TriggerPlayerChangeDir;
			public Vector3 PlayerChangeDir;
			public Quaternion PlayerChangeRot;

			public bool keepDefaultColors;
			public bool UseSharedMaterial;

			public bool DontChangeBaseMaterialColor;

			public DistanceMarker distanceMarker;

			protected Transform Visual;
			public Transform footprint;

			public bool IsActive;

			#region Awake/Init

			/// <summary>
			/// Guarded by _isAwake so Init, ResetToInitialState, StartRising and ApplyTheme can all
			/// call it; components are looked up only on the first call.
			/// </summary>
			protected virtual void Awake ()
			{
						if (_isAwake)
									return;
						_isAwake = true;

						// Captured once; Init skips its colour, light and rising setup when this
						// is false, and StartRising restores this value instead of forcing true.
						initialEnabledState = enabled;

						if (platformLight == null)
									platformLight = GetComponentInChildren<Light> ();

						_collider = GetComponent<Collider> ();
						// Remembered so Init can restore the collider's trigger setting on every
						// reuse.
						DefaultTriggerValue = _collider.isTrigger;

						render = GetComponent<Renderer> ();
						if (render == null) {
									render = GetComponentInChildren<Renderer>();
						}
						rg = GetComponent<Rigidbody> ();
						
						// Without a child named Visual, the renderer's own transform serves as the
						// visual.
						Visual = transform.Find ("Visual");
						if (!Visual)
									Visual = render.transform;


						if (!distanceMarker)
						{
							var dm = GetComponentsInChildren<DistanceMarker> (true);
							if (dm.Length > 0)
								distanceMarker = dm[0];
						}

						if (!AudioSrc)
									AudioSrc = GetComponent<AudioSource> ();

						initialVisualRotation = Quaternion.identity;
			}

			/// <summary>
			/// Returns a pooled instance to a neutral state: row, pair and footprint links dropped,
			/// base material restored and the component disabled.
			/// </summary>
			public virtual void ResetToInitialState ()
			{
						RestictPlayerMove = false;
						basementPlatform = null;

						Awake ();
						
						_ISRISEN = false;
						IsActive = true;

						wasEnabled = false;
						if (render)
									render.enabled = true;
						if (platformLight)
									platformLight.enabled = false;
						isTriggeredByPlayer = false;

						// Reassigning the base material and dropping the cached list makes
						// renderMaterials rebuild from the renderers on next use.
						if (baseMaterial && UseBaseMaterial) {
									renderMaterial = baseMaterial;
									cachedMaterials = null;
						}


						Col = 0;

						parentRow = null;
						pair = null;
						footprint = null;

						pairPosInBlock = new Vector2 (-2, -2);
						if (rg) {
									rg.mass = 100000;
									rg.isKinematic = false;
						}
						TriggerPlayerChangeDir = false;
						if (distanceMarker) {
									distanceMarker.OnlyForPlayer = false;
									distanceMarker.target = null;
									distanceMarker.gameObject.SetActive (false);
						}
						isTurningUp = false;

						// Stops FixedUpdate and subclass Update; wasEnabled cleared above lets
						// StartRising turn it back on.
						enabled = false;

						if (GameController.Instance.Spawn.dev_disablecolliders)
									_collider.enabled = false;
						
			}

	
			#endregion

			protected bool _isAwake;

			/// <summary>
			/// parentRow is read from the transform parent, so the platform must already sit under
			/// its row for the neighbour properties to work.
			/// </summary>
			public virtual void Init ()
			{
						Awake ();
						ApplyTheme ();

						wasEnabled = false;

						if (transform.parent != null) {
									parentRow = transform.parent.GetComponent<PlatformsRow> ();
						}
			
						// A platform that started disabled gets only theme and row setup: no
						// colour, rising, turn-up or trigger restore.
						if (!initialEnabledState)
									return;

						if (platformLight != null) {
									platformLight.enabled = false;
						}

						// A shader whose name contains Illumin counts as already emissive, so
						// UpdateVisual will not swap it in again.
						isMaterialEmissionEnabled = emissionMaterial && renderMaterial.shader.name.Contains ("Illumin");

						// By day this instance's lights and emission are switched off, and Init
						// does not turn them back on.
						if (!EnvironmentController.NightMode) {
									emissionEnabled = false;
									lightsEnabled = false;
						}

						// The schema is read only when at least one exists; otherwise colors keeps
						// whatever it held before.
						ColorSchemaIndex = Mathf.Clamp (ColorSchemaIndex, 0, ColorSchemas.Length - 1);

						if (ColorSchemas.Length > 0)
									colors = ColorSchemas [ColorSchemaIndex].colors;


						if (!startColorWhite) {
									if (colors != null && colors.Length > 0 && !DontChangeBaseMaterialColor) {

												// A platform not yet risen starts with light and
												// emission forced off unless StartWithRisedVisual is
												// set.
												UpdateVisual (colors [0], !StartWithRisedVisual);
									} else
												UpdateVisual (!StartWithRisedVisual);
						}

						if (RiseOnStart) {
									StartRising ();
						}

						debug_prev = PreviousPlatform;
						debug_next = NextPlatform;
						debug_left = LeftPlatform;
						debug_rigt = RightPlatform;



						// TurnUpVector times 180 gives Euler angles, e.g. forward yields (0, 0,
						// 180), flipping the platform about z; StartRising later animates it back
						// to identity.
						if (TurnUp) {
									turnedVisualRotation = Quaternion.Euler (TurnUpVector * 180);
									transform.localRotation = turnedVisualRotation;
						}

						_collider.isTrigger = DefaultTriggerValue;
			}

			[HideInInspector]
			public Vector3 TurnUpVector = Vector3.forward;

			/// <summary>
			/// Unity calls this when the renderer on this object becomes visible; it re-enables a
			/// collider that the dev setting in ResetToInitialState may have turned off.
			/// </summary>
			protected void OnBecameVisible ()
			{
						_collider.enabled = true;
						if (StartRisingOnBecameVisible)
									StartRising ();
			}

			#region Fixed & Late Update

			Quaternion initialVisualRotation,
			turnedVisualRotation;
			float rotationT = 0;
			bool isTurningUp = false;
			public float TurnUpSpeed = 1f;

			/// <summary>
			/// rotationT grows by TurnUpSpeed per second, so with TurnUpSpeed 1 and the default
			/// 0.02 s fixed step the flip takes 50 steps, the last one snapping to the exact
			/// rotation.
			/// </summary>
			protected virtual void FixedUpdate ()
			{
						if (isTurningUp) {
									rotationT += Time.fixedDeltaTime * TurnUpSpeed;
									if (rotationT < 1f) {
												transform.localRotation = Quaternion.Lerp (turnedVisualRotation, initialVisualRotation, rotationT);
												// The platform taken in StartRising rotates in step
												// with this one.
												if (basementPlatform) {
															basementPlatform.transform.localRotation = Quaternion.Lerp (turnedVisualRotation, initialVisualRotation, rotationT);
												}
									} else {
												transform.localRotation = initialVisualRotation;
												if (basementPlatform) {
															basementPlatform.transform.localRotation = initialVisualRotation;
												}
												isTurningUp = false;
									}
						}
			}

			/// <summary>
			/// Sets the light and the shader of every collected material; forceNoEmission turns
			/// both off for this call without changing lightsEnabled or emissionEnabled.
			/// </summary>
			protected virtual void UpdateVisual (bool forceNoEmission = false)
			{
						if (platformLight != null) {
									if (lightsEnabled && !forceNoEmission)
												platformLight.enabled = true;
									else
												platformLight.enabled = false;
						}
						if (emissionEnabled && !forceNoEmission && emissionMaterial && !isMaterialEmissionEnabled) {
									for (int i = 0; i < renderMaterials.Length; i++) {
												renderMaterials [i].shader = emissionMaterial.shader;
												renderMaterials [i].globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
									}
									isMaterialEmissionEnabled = true;
						}
						if (isMaterialEmissionEnabled) {
									if (!emissionEnabled || forceNoEmission) {
												// Without a base material there is no shader to
												// return to, so the emissive shader and its flag
												// stay.
												if (baseMaterial) {
															for (int i = 0; i < renderMaterials.Length; i++) {
																		renderMaterials [i].shader = baseMaterial.shader;
															}
															isMaterialEmissionEnabled = false;
												}
									}
						}


			}

			/// <summary>
			/// Applies the light and shader state first, then tints the light and every collected
			/// material; keepDefaultColors skips only the colouring.
			/// </summary>
			protected virtual void UpdateVisual (Color clr, bool forceNoEmission = false)
			{
						UpdateVisual (forceNoEmission);

						if (keepDefaultColors)
									return;
						if (platformLight && platformLight.enabled) {
									platformLight.color = clr;
									// Intensity accumulates per call rather than being set: at 2.4
									// and a 0.02 s frame each call adds 0.048, up to
									// MaxLightIntencity.
									platformLight.intensity += BaseLightIntencity * Time.deltaTime;
						
									if (platformLight.intensity > MaxLightIntencity)
												platformLight.intensity = MaxLightIntencity;
						}

						for (int i = 0; i < renderMaterials.Length; i++) {
									renderMaterials [i].color = clr;
						}

			}

			#endregion

			#region IPooledObject implementation

			/// <summary>
			/// Marks the platform risen, re-enables the component once per reuse and starts the
			/// turn-up if Init flipped it.
			/// </summary>
			public virtual void StartRising (int riseOffset = 0)
			{
						if (!_isAwake)
									Awake ();

						_ISRISEN = true;

						if (!wasEnabled) {
									enabled = initialEnabledState;
									wasEnabled = true;
						}

						if (AllowTurningUp && TurnUp) {
									if (NeedsSimplePlatform) {
												// The row's platform at this column is rotated along
												// with this one during the turn-up.
												basementPlatform = parentRow.Platforms [Col];
									}
									rotationT = 0f;
									isTurningUp = true;
						}

						_collider.enabled = true;
			}

			[HideInInspector]
			public bool TurnUp = false;
			public bool AllowTurningUp = false;

			PlatformBase basementPlatform;

			public bool RestictPlayerMove;
	
			#endregion

			protected Material cachedMaterial;

			/// <summary>
			/// Distinct materials from all child renderers, inactive ones included, except particle
			/// systems, distance markers, direct children of footprint and Coin-tagged objects;
			/// built once and cached until cachedMaterials is cleared.
			/// </summary>
			protected Material[] renderMaterials {
					get {
								if (cachedMaterials == null) {
											var mats = new System.Collections.Generic.List<Material> ();
											var rends = GetComponentsInChildren<Renderer> (true);
											foreach (var r in rends) {

													if (r.GetComponent<ParticleSystem>() || r.GetComponent<DistanceMarker>() ||
														(footprint && r.transform.parent == footprint) || r.tag == "Coin")
																continue;
						
													// Shared materials change the asset for every
													// renderer using it; materials gives per-renderer
													// copies that Unity creates on first access.
													var matsOfRender = UseSharedMaterial ? r.sharedMaterials : r.materials;
													for (int i = 0; i < matsOfRender.Length; i++) {
																if (!mats.Contains (matsOfRender [i])) {
																			mats.Add (matsOfRender [i]);
																}
													}
											}
											cachedMaterials = mats.ToArray ();
								}
								return cachedMaterials;
					}
					// Assigns only to the main renderer, not to the child renderers the getter
					// gathers from.
					set {
								cachedMaterials = value;
								if (UseSharedMaterial)
											render.sharedMaterials = cachedMaterials;
								else
											render.materials = cachedMaterials;
					}
			}

			protected bool DefaultTriggerValue = false;

			protected Material[] cachedMaterials;

			protected Material renderMaterial {
					get {

								if (cachedMaterial == null) {
											cachedMaterial = (UseSharedMaterial) ? render.sharedMaterial : render.material;
								}
								return cachedMaterial;
					}
					set {
								cachedMaterial = value;
								if (UseSharedMaterial) {
											render.sharedMaterial = cachedMaterial;
								} else {
											render.material = cachedMaterial;
								}
					}
			}

			/// <summary>
			/// Set by StartRising and cleared by ResetToInitialState.
			/// </summary>
			public bool _ISRISEN = false;

			/// <summary>
			/// Keeps StartRising from re-enabling the component more than once between resets or
			/// Inits.
			/// </summary>
			bool wasEnabled = false;

			/// <summary>
			/// ResetToInitialState does not clear this, so a theme visual stays through pool reuse.
			/// </summary>
			bool isThemeAplied = false;

			protected bool initialEnabledState;

			public bool UseBaseMaterial = true;

			#region IPooledObject implementation


			public virtual void Activate ()
			{
			}

			public virtual void Deactivate ()
			{

			}

			public virtual void InitInactive ()
			{
			}

			#endregion

			/// <summary>
			/// Stops updates, zeroes velocity and ends this component's coroutines; the object
			/// stays visible and active.
			/// </summary>
			public virtual void Disable ()
			{
						enabled = false;

						if (rg) {
									rg.velocity = Vector2.zero;
						}

						StopAllCoroutines ();
			}

			/// <summary>
			/// Subclasses return a prefab to replace the default visual; null keeps the existing
			/// one.
			/// </summary>
			protected virtual GameObject  GetThemeVisual(){
				 return null;
			}

			public void ApplyTheme(){
				if (isThemeAplied)
					return;
				isThemeAplied = true;

				if (!_isAwake)
					Awake ();
				var vis = GetThemeVisual ();
				if (!vis) {
					if (!Visual)
						Visual = render.transform;
					return;
				}

				// Placed at the old renderer's position and rotation, then parented to this
				// platform, so it takes the old visual's place.
				GameObject visual = Instantiate (vis, render.transform.position, render.transform.rotation);
				visual.transform.SetParent (transform);

				// A PooledObject component on the copy is logged and destroyed, so the copy stays
				// owned by this platform.
				var pool = visual.GetComponent<PooledObject> ();
				if (pool) {
					Debug.LogWarning ("POOLED OBJ: " + pool, pool);
					Destroy (pool);
				}

				// render and Visual now point into the new object, so later material lookups use
				// its renderers.
				Destroy (Visual.gameObject);
				render = visual.GetComponentInChildren<Renderer> ();
				Visual = visual.transform;
			}
}
