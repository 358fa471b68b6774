/*
 * Loads skin prefabs from the Resources "Skins" folder plus additionalSkins and keeps hidden,
 * stripped copies of them in playerPrefabs. It also tracks which skin IDs are unlocked and which
 * crystals each skin has collected, and saves both to PlayerPrefs. Init loads the saved unlock
 * list; LoadPlayerPrefabsFromFolder then builds the copies and loads crystal data. Without
 * IgnoreSkinLock, the copies take their unlock state from that saved list, so Init must run first.
 * Lookups, unlocks, crystal saves and LockedSkinsCount all need the copies to be loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SkinsManager : MonoBehaviour
{

	public GameController gameController;

	[NonSerialized]
	public Player[] playerPrefabs;
	public float SwipeLength = 0.015f;

	[Space(10)]
	public float StartSpeed;
	public bool Immortal;
	public bool SwipeControl;
	public bool IgnoreSkinLock = true;

	[Space(5)]
	[SerializeField] ColorSchema[] ColorSchemasDay;
	[SerializeField] ColorSchema[] ColorSchemasNight;
	/// <summary>
	/// Evaluated on each read, so switching night mode changes the result at once.
	/// </summary>
	public ColorSchema[] ColorSchemas {
		get {
			return EnvironmentController.NightMode ? ColorSchemasNight : ColorSchemasDay;
		}
	}

	public int CrystalsCountPerLevel = 3;
	public Player[] additionalSkins;

	public ParticleSystem DeathFlashParticleSystem;
	List<int> unlockedSkinIDs = new List<int>();
	int TotalCollectedCrystals;

	public bool ReadCrystalsFromPrefabs;

	public void Init() {
		LoadUnlockedSkinsIDs ();
	}

	//playerPrefabs load procedure
	public void LoadPlayerPrefabsFromFolder() {
		// Once the copies are built, later calls (such as the one from ChangeSkinsLock) reuse
		// them.
		if (playerPrefabs != null && playerPrefabs.Length > 0) {
			return;
		}

		//Load from folder
		Player[] loadedFromResources = Resources.LoadAll<Player> ("Skins");

		List<int> ids = new List<int>(loadedFromResources.Length);
		if (additionalSkins.Length > 0) {
			List<Player> list = new List<Player>(loadedFromResources);
			foreach(Player skin in additionalSkins) {
				list.Add(skin);
			}
			loadedFromResources = list.ToArray();
		}

		playerPrefabs = new Player[loadedFromResources.Length];

		bool ignoreSkinsLock = IgnoreSkinLock;
		// With IgnoreSkinLock, the saved unlock list is discarded and rebuilt from each prefab's
		// own IsUnlocked flag, then saved at the end.
		if (ignoreSkinsLock) {
			unlockedSkinIDs.Clear();
		}
		for (var i = 0; i < loadedFromResources.Length; ++i) {
			//hide child skins
			playerPrefabs[i] = GameObject.Instantiate(loadedFromResources[i].gameObject).GetComponent<Player>();
			playerPrefabs[i].gameObject.SetActive(true);
			// Removes the "(Clone)" suffix that Instantiate adds, so the name matches the asset;
			// GetPrefabForGame relies on this to build its Resources path.
			playerPrefabs[i].name = playerPrefabs[i].name.Replace("(Clone)", string.Empty);
			playerPrefabs[i].gameObject.hideFlags = HideFlags.HideInHierarchy;

			// A duplicate ID is only logged and the copy is kept; FindSkinByID will then return
			// the first skin with that ID.
			int ix = ids.IndexOf(playerPrefabs[i].ID);
			if (ix >= 0) {
				Debug.LogError("Player prefab ID dublicate found: " + playerPrefabs[i].ID + " " + playerPrefabs[i].name + " and " + playerPrefabs[ix].name, playerPrefabs[i].gameObject);
			}
			ids.Add(playerPrefabs[i].ID);

			if (ignoreSkinsLock) {
				if (playerPrefabs [i].IsUnlocked) {
					unlockedSkinIDs.Add(playerPrefabs[i].ID);
				}
			} else {
				playerPrefabs [i].IsUnlocked = unlockedSkinIDs.Contains(playerPrefabs[i].ID);
			}

			if (!playerPrefabs[i].DeathParticleSystem) {
				playerPrefabs[i].DeathParticleSystem = playerPrefabs[i].GetComponentInChildren<ParticleSystem>();
			}

			if (!playerPrefabs [i].TrailsContainer) {
				playerPrefabs [i].TrailsContainer = playerPrefabs [i].transform.Find ("Trails");
			}
			
			// Each skin needs a trails container and a death particle system here. The copy is
			// stripped of trails, death effect, lights, audio and physics, so it only holds data
			// and visuals.
			UnityEngine.Object.Destroy(playerPrefabs[i].TrailsContainer.gameObject);
			
			UnityEngine.Object.Destroy(playerPrefabs[i].DeathParticleSystem.gameObject);
			if (playerPrefabs [i].playerLight) {
				UnityEngine.Object.Destroy (playerPrefabs [i].playerLight);
			}
			if (playerPrefabs [i].playerLightSelfIllum) {
				UnityEngine.Object.Destroy (playerPrefabs [i].playerLightSelfIllum);
			}
			UnityEngine.Object.Destroy(playerPrefabs[i].GetComponent<AudioSource>());
			UnityEngine.Object.Destroy(playerPrefabs[i].GetComponent<Rigidbody>());
			playerPrefabs[i].gameObject.SetActive(false);
		}

		GameController.Instance.CleanResources ();

		if (ignoreSkinsLock) {
			SaveUnlcokedSkinsIDs();
		}

		// Runs after the copies exist, because crystal data is applied by looking skins up by ID.
		LoadSkinCrystals ();
	}

	void checkCrystals(Player playerprefab) {
		playerprefab.LoadAssets ();

		int count = 0;
		foreach (BlockConfig config in playerprefab.level.Blocks) {
			foreach (BlockPlatformsArray lines in config.platforms) {
				if (lines.isDisabled) {
					continue;
				}
				foreach (BlockPlatformsRow rows in lines.lst) {
					foreach (BlockPlatformDescriptor itm in rows.lst) {
						// && binds tighter than ||, so a platform counts if its prefab name
						// contains "Money" or if it spawns a crystal.
						if (itm.prefab && itm.prefab.name.Contains ("Money") || itm.SpawnCrystal) {
							count ++;
						}
					}
				}
			}
		}

		if (count != CrystalsCountPerLevel) {
			Debug.Log (playerprefab + " " + count);
		}
	}

	void GenLocalizationXML() {
		string result = string.Empty;
		foreach (Player skin in GameController.Instance.skinsController.playerPrefabs) {
			// Builds one XML data entry per skin, keyed "lbl_skin_" plus the skin name, and prints
			// the whole block to the log.
			result += "\t<data name=\"lbl_skin_" + skin.name + "\" xml:space=\"preserve\">\n<value>" + skin.Label + "</value>\n</data>\n";
		}
		Debug.Log (result);
	}

	public void SetSkinCrystals(Player prefab, uint cnt, uint pos) {
		prefab.CollectedCrystalsBefore = prefab.CollectedCrystalsMax;
		// The position is a bitmask that is only ever ORed in, so collected bits are never
		// cleared; for example, 0b101 then 0b010 gives 0b111. The old maximum goes into
		// CollectedCrystalsBefore for comparison.
		prefab.CollectedCrystalsPos |= pos;
		prefab.CollectedCrystalsMax = prefab.GetCollectedCrystalsCount();

		SaveSkinCrystals();
	}

	void SaveSkinCrystals() {
		string[] arr = new string[playerPrefabs.Length];
		
		TotalCollectedCrystals = 0;
		for(int i=0; i < playerPrefabs.Length; i++){
			// Each entry is "ID:mask", for example "4:5". The sum of every skin's maximum is
			// reported to the crystal leaderboard.
			arr[i] = playerPrefabs[i].ID + ":"+ playerPrefabs[i].CollectedCrystalsPos;
			TotalCollectedCrystals += (int)playerPrefabs[i].CollectedCrystalsMax;
		}

		GamecenterController.Instance.ReportScore (GamecenterController.Instance.LeaderboardCrystalIds, TotalCollectedCrystals);

		PlayerPrefsX.SetStringArray ("SkinsCrystals", arr);
		PlayerPrefs.Save ();
	}

	void LoadSkinCrystals() {
		string[] allSkinsSettings = PlayerPrefsX.GetStringArray ("SkinsCrystals", string.Empty, 0);
		TotalCollectedCrystals = 0;

		// With no saved data in the editor and ReadCrystalsFromPrefabs set, the prefab values are
		// kept. Otherwise every skin is reset to zero and the loop below runs zero times.
		if(allSkinsSettings == null || allSkinsSettings.Length == 0){
			if (Application.isEditor && ReadCrystalsFromPrefabs) {
				return;
			} else {
				for(int i = 0; i < playerPrefabs.Length; ++i){
					playerPrefabs[i].CollectedCrystalsPos = playerPrefabs[i].CollectedCrystalsMax = 0;
				}
			}
		}

		for (int i = 0; i < allSkinsSettings.Length; ++i) {
			string[] arr = allSkinsSettings[i].Split(new char[]{':'});
			int id = -1;
			int crystalsPos = 0;
			// Entries are expected in the "ID:mask" form written by SaveSkinCrystals. A failed
			// TryParse sets its output to 0, so an unreadable ID becomes 0, not -1.
			int.TryParse(arr[0], out id);
			int.TryParse(arr[1], out crystalsPos);
			
			Player skin = FindSkinByID(id);
			if (skin) {
				skin.CollectedCrystalsPos = (uint)crystalsPos;
				skin.CollectedCrystalsMax = skin.GetCollectedCrystalsCount();
				// Before is set equal to Max, so a freshly loaded skin shows no newly collected
				// crystals.
				skin.CollectedCrystalsBefore = skin.CollectedCrystalsMax;
			}
		}

		for(int i=0; i < playerPrefabs.Length; i++){
			TotalCollectedCrystals += (int)playerPrefabs[i].CollectedCrystalsMax;
		}

		// Writes the same array back unchanged.
		PlayerPrefsX.SetStringArray ("SkinsCrystals", allSkinsSettings);
		PlayerPrefs.Save ();
	}

	public void UnlockSkin(int ID){
		Player skin = FindSkinByID(ID);
		if(!skin){
			return;
		}

		skin.IsUnlocked = true;
		// The flag is set even if the ID is already listed. If the unlocked skin is the session's
		// main skin, a new main skin is requested; the list is saved only when the ID is new.
		if (GameSession.Instance.MainSkinPrefab && GameSession.Instance.MainSkinPrefab.ID == ID) {
			GameSession.Instance.NeedsPickUpNewMainSkin = true;
		}

		if (unlockedSkinIDs.Contains(ID)) {
			return;
		}

		unlockedSkinIDs.Add(ID);
		
		SaveUnlcokedSkinsIDs();
	}

	public void LockSkin(int ID){
		if (!unlockedSkinIDs.Contains(ID)) {
			return;
		}

		Player skin = FindSkinByID(ID);
		if(!skin){
			return;
		}
		
		skin.IsUnlocked = false;
		unlockedSkinIDs.Remove(ID);
		
		SaveUnlcokedSkinsIDs();
	}
	
	void SaveUnlcokedSkinsIDs() {
		PlayerPrefsX.SetIntArray ("UnlockedSkins", unlockedSkinIDs.ToArray());
		PlayerPrefs.Save ();
	}

	void LoadUnlockedSkinsIDs(){
		unlockedSkinIDs = new List<int>(PlayerPrefsX.GetIntArray("UnlockedSkins", -1, 0));
	}

	public void UnloadPlayerPrefabs() {
		// the hidden copies stay: GameSession's main/current skin are copies, and FindSkinByID, LockedSkinsCount,
		// SaveSkinCrystals and PurchaseController read playerPrefabs later; only the loaded assets are let go
		GameController.Instance.CleanResources ();
	}

	/// <summary>
	/// Linear search that logs an error and returns null when the ID is not found, so callers must
	/// check the result.
	/// </summary>
	public Player FindSkinByID (int id) {
		for(int i = 0; i < playerPrefabs.Length; ++i) {
			if(playerPrefabs[i].ID == id){
				return playerPrefabs[i];

			}
		}

		Debug.LogError("Skin with ID = " + id + " not found");
		return null;
	}

	public void ResetPlayerPrefs() {
		// Deletes only the stored keys; the in-memory list and the copies' flags stay as they are
		// until the next load.
		PlayerPrefs.DeleteKey ("SkinsCrystals");
		PlayerPrefs.DeleteKey ("UnlockedSkins");
		PlayerPrefs.Save ();
	}

	public void ChangeSkinsLock(bool lockSkins = false) {
		LoadPlayerPrefabsFromFolder ();

		unlockedSkinIDs.Clear();
		// Sets every copy to the same state and replaces the saved list with either all IDs or
		// none.
		foreach (Player skin in playerPrefabs) {
			skin.IsUnlocked = !lockSkins;
			if (!lockSkins) {
				unlockedSkinIDs.Add(skin.ID);
			}
		}

		SaveUnlcokedSkinsIDs ();
	}

	public int LockedSkinsCount {
		get {
			// Counts unlocked IDs against loaded copies; for example, 10 skins with 3 listed IDs
			// gives 7. Listed IDs with no matching skin lower the result.
			return playerPrefabs.Length - unlockedSkinIDs.Count;
		}
	}

	public Player GetPrefabForGame(Player skin) {
		// The skin must exist as an asset under Resources/Skins. The loaded asset receives the
		// copy's progress and unlock state, so the game instance starts with them.
		string name = "Skins/" + skin.name.Replace ("(Clone)", string.Empty).Trim ();
		Player res = Resources.Load<Player> (name);
		res.CollectedCrystalsPos = skin.CollectedCrystalsPos;
		res.CollectedCrystalsMax = skin.CollectedCrystalsMax;
		res.IsUnlocked = skin.IsUnlocked;
		return res;
	}
}
