/*
 * Picks the font that matches the language currently loaded in LanguageManager, falling back to
 * defaultFont. LanguageCodes and FontsNames are parallel lists: index i of one pairs with index i
 * of the other to give a Resources path. The static accessors go through _instance, which the
 * constructor sets, so calling them before any instance exists fails. Awake can force a language,
 * then loads every listed font and unloads all of them except the current and default fonts.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SmartLocalization;

public class FontsLocalization : MonoBehaviour
{
	public Font defaultFont;

	public List<string> LanguageCodes = new List<string>();
	public List<string> FontsNames 	= new List<string>();

	public string debug_force_language = string.Empty;

	public bool UnloadFonts = true;

	/// <summary>
	/// Set by the constructor, so the last instance created wins.
	/// </summary>
	private static FontsLocalization _instance;
	public static FontsLocalization Instance {
		get { return _instance; }
	}

	/// <summary>
	/// This starts as "en" while currentFont is null. On the first call with English active,
	/// LoadFont returns at once and getFont falls back to defaultFont.
	/// </summary>
	private string currentLangCode = "en";
	private Font currentFont;

	public string FontsPath = "Fonts/";

	private Font[] loadedFonts;


	private FontsLocalization() {		
		_instance = this;
	}

	void Awake() {
		if (LanguageCodes.Count != FontsNames.Count) {
			Debug.LogError("FontsLocalization corrupted");
		}

		if ( debug_force_language != string.Empty ) {
			LanguageManager.Instance.ChangeLanguage(debug_force_language);
			Debug.LogWarning("LANGUAGE FORCED " + debug_force_language);
		}

		LoadAll();
		UnloadAll ();
	}

	public static Font GetFont() {
		return _instance.getFont();
	}


	void ResetToDefault() {
		currentFont = defaultFont;
		currentLangCode = "en";
	}

	Font getFont() {
		LoadFont ();
		if ( !currentFont ) currentFont = defaultFont;
		return currentFont;
	}

	void LoadFont() {
		string lang = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
		// The cached code is updated before the load is tried. A font that fails to load is
		// therefore not retried until the language changes.
		if ( currentLangCode == lang ) return;

		currentLangCode = lang;
		int currLangIndex = LanguageCodes.IndexOf(currentLangCode);

		Font loadedFont = null;

		if ( currLangIndex >= 0 && currLangIndex < FontsNames.Count ) {
			string path = FontsPath + FontsNames[currLangIndex];
			loadedFont = Resources.Load<Font>(path);

			if ( loadedFont ) {
				// The old font is released only when unloading is enabled, it is not the default
				// font, and the new font is a different asset.
				if ( UnloadFonts && currentFont != defaultFont && currentFont != loadedFont )
					Resources.UnloadAsset(currentFont);
				
				currentFont = loadedFont;
			} else {
				Debug.LogError("font " + path + " not loaded");
			}
		}

		//fallback
		if ( !loadedFont )
			currentFont = defaultFont;
	}

	/// <summary>
	/// The array is sized from FontsNames.Count the first time only. Each slot is filled from
	/// FontsPath + name, for example "Fonts/" plus the list entry.
	/// </summary>
	public void LoadAll() {
		if ( loadedFonts == null )
			loadedFonts = new Font[FontsNames.Count];

		for( int i = 0; i < FontsNames.Count; i++ ) {
			loadedFonts[i] = Resources.Load<Font>(FontsPath + FontsNames[i]);
		}
	}

	public void UnloadAll() {
		if ( loadedFonts == null ) return;

		for( int i = 0; i < loadedFonts.Length; i++ ) {
			// The current and default fonts stay in memory. Every slot is cleared either way, so
			// the array stays allocated but holds no references.
			if ( loadedFonts[i] != currentFont && loadedFonts[i] != defaultFont )
				Resources.UnloadAsset(loadedFonts[i]);
			loadedFonts[i] = null;
		}
	}


	public static Font GetFontForLang( string langCode ) {
		return _instance.getFontForLang(langCode);
	}

	/// <summary>
	/// Returns null if LoadAll never ran. It returns defaultFont for an unlisted code, and
	/// otherwise whatever the matching slot holds, which UnloadAll has cleared.
	/// </summary>
	Font getFontForLang( string langCode ) {
		if ( loadedFonts == null ) return null;

		int currLangIndex = LanguageCodes.IndexOf(langCode);
		Font toReturn = defaultFont;

		if ( currLangIndex >= 0 && currLangIndex < loadedFonts.Length ) {
			toReturn = loadedFonts[currLangIndex];
		}
		return toReturn;
	}

}
