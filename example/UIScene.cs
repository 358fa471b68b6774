// The start (host side): the UI of the scene and the scene's services, as the editor's scene holds them:
// canvas, UIController with its screens and popups, the UI animator and its clips (events as the UI
// expects them), GameSession, the store, ads, rating, game services and fonts. Art is blank.
using System.Collections.Generic;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

/// <summary>
/// Holds the scene objects GameScene reads: the UI controller, the session, the setting panel and
/// the timer and direction labels. The static assets come from BuildAssets and must exist before
/// Build reads them.
/// </summary>
public class UIScene
{
    public UIController UI;
    public GameSession Session;
    public GameObject SettingPanel;
    public Text LblTimer;
    public Text LblDir;

    /// <summary>
    /// These statics are shared by BuildAssets and Build. If Build runs without BuildAssets first,
    /// the crystal prefab, sprites and click sound are null.
    /// </summary>
    static UIPanelCrystals crystalPanelPrefab;
    static Sprite crystalOn, crystalOff, toggleOn, toggleOff;
    static AudioClip click;

    /// <summary>
    /// Makes the assets once per process. Session calls this inside Host.Assets(), before any scene
    /// is loaded.
    /// </summary>
    public static void BuildAssets()
    {
        crystalOn = new Sprite { name = "crystal" };
        crystalOff = new Sprite { name = "crystal_off" };
        toggleOn = new Sprite { name = "toggle_on" };
        toggleOff = new Sprite { name = "toggle_off" };
        click = Host.Sound("click", 0.1f);
        // The sprites are assigned above this line because CrystalPanel reads crystalOn and
        // crystalOff. The panel is built with no parent, handed to Host.Serialize, and later given
        // to the collection as its prefab.
        crystalPanelPrefab = CrystalPanel("CrystalPanel", null);
        Host.Serialize(crystalPanelPrefab);
        // These paths are the ones Build loads with Resources.Load, and the font names match the
        // FontsNames list set there.
        Host.Register("Fonts/Default", new Font { name = "Default" });
        Host.Register("Fonts/Cyrillic", new Font { name = "Cyrillic" });
    }

    /// <summary>
    /// Every UI node gets a RectTransform and layer 5, which Session defines as "UI". With a null
    /// parent the node stays at the root, as the canvas does. With active false it starts hidden,
    /// which is how the popups and dev panels begin.
    /// </summary>
    static GameObject Node(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.layer = 5;
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// The text argument is only the starting text. A non-null key adds a LocalizedText that
    /// carries that key.
    /// </summary>
    static Text Label(string name, Transform parent, string text = "", string key = null)
    {
        var t = Node(name, parent).AddComponent<Text>();
        t.text = text;
        if (key != null) t.gameObject.AddComponent<LocalizedText>().localizedKey = key;
        return t;
    }

    static Image Picture(string name, Transform parent, bool active = true)
    {
        return Node(name, parent, active).AddComponent<Image>();
    }

    /// <summary>
    /// The fifth positional argument is arg, not active. So calls such as Btn(...,
    /// "OnCollectionClick", false) pass false to the handler and leave the button active. A null
    /// target leaves onClick unwired, and GameScene wires btn_debug_settings and dev_btnwin later.
    /// </summary>
    static Button Btn(string name, Transform parent, Component target, string method, object arg = null, bool active = true)
    {
        var go = Node(name, parent, active);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        if (target != null) Host.Wire(b.onClick, target, method, arg);
        return b;
    }

    /// <summary>
    /// A Btn plus a ToggleButton that uses the on and off sprites from BuildAssets. The click goes
    /// to the target method as for any button.
    /// </summary>
    static ToggleButton Switch(string name, Transform parent, Component target, string method)
    {
        var b = Btn(name, parent, target, method);
        var t = b.gameObject.AddComponent<ToggleButton>();
        t.img_ON = toggleOn;
        t.img_OFF = toggleOff;
        return t;
    }

    /// <summary>
    /// An input field sits on a node with an Image. Session's type command finds the field by its
    /// object name.
    /// </summary>
    static InputField Field(string name, Transform parent)
    {
        var go = Node(name, parent);
        go.AddComponent<Image>();
        return go.AddComponent<InputField>();
    }

    static Toggle Check(string name, Transform parent)
    {
        return Node(name, parent).AddComponent<Toggle>();
    }

    /// <summary>
    /// Every animator in this scene uses UnscaledTime, so its clips keep playing when
    /// Time.timeScale is 0, for example during a pause.
    /// </summary>
    static Animator Animated(GameObject go, AnimatorUpdateMode mode, params AnimationClip[] clips)
    {
        var a = go.AddComponent<Animator>();
        a.runtimeAnimatorController = Host.Controller(clips);
        a.updateMode = mode;
        return a;
    }

    /// <summary>
    /// Each named event is placed at the clip's end and the clip does not loop. For example,
    /// Clip("UIShowPause", 0.3f, "OnPauseShown") gives one event at 0.3 s. With no names the event
    /// array is empty, as for the additional-buttons clips.
    /// </summary>
    static AnimationClip Clip(string name, float length, params string[] eventsAtEnd)
    {
        var events = new AnimationEvent[eventsAtEnd.Length];
        for (int i = 0; i < events.Length; i++) events[i] = Host.Event(length, eventsAtEnd[i]);
        return Host.Clip(name, length, false, events);
    }

    // a panel of three crystals, each animated (Idle, CrystalUnlock with its events)
    static UIPanelCrystals CrystalPanel(string name, Transform parent)
    {
        // Each crystal gets a proxy whose panelCry points back at this panel. The CrystalUnlock
        // events fire on the crystal's own object, where that proxy sits.
        var root = Node(name, parent);
        var panel = root.AddComponent<UIPanelCrystals>();
        var row = Node("Crystals", root.transform);
        // The array length of 3 matches the loop count, so each slot is filled with one animated
        // image.
        panel.Crystals = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            var img = Picture("crystal" + i, row.transform);
            var proxy = img.gameObject.AddComponent<UIAnimationCrystalProxy>();
            proxy.panelCry = panel;
            // CrystalUnlock lasts 0.4 s, with PlayParticleEffect at 0.2 s and PlayNextUnlock at
            // its end. Host.Clip is used here because Clip can only place events at the end.
            Animated(img.gameObject, AnimatorUpdateMode.UnscaledTime,
                Host.Clip("Idle", 1f, true),
                Host.Clip("CrystalUnlock", 0.4f, false, Host.Event(0.2f, "PlayParticleEffect"), Host.Event(0.4f, "PlayNextUnlock")));
            panel.Crystals[i] = img;
        }
        panel.spr_crystal = crystalOn;
        panel.spr_crystal_off = crystalOff;
        panel.psCrystal = Node("psCrystal", root.transform).AddComponent<ParticleSystem>();
        panel.audioSrc = root.AddComponent<AudioSource>();
        return panel;
    }

    /// <summary>
    /// Builds the services first, then the UI root and its animator, the canvas, the in-game, menu
    /// and popup screens, the settings, collection, skin page, new-skin, level-complete and
    /// skins-machine screens, and the debug setting panel. It returns the references GameScene will
    /// wire to the GameController.
    /// </summary>
    public static UIScene Build(World world)
    {
        var s = new UIScene();

        // services
        var services = new GameObject("Services");
        // All services share one GameObject named Services. Only the Android IDs are set for
        // purchases and leaderboards.
        var purchases = services.AddComponent<PurchaseController>();
        purchases.purchaseNOADSids = new SkinPurchaseIDs { AndroidPurchaseID = "noads" };
        purchases.purchaseSpecialOfferids = new SkinPurchaseIDs { AndroidPurchaseID = "special_offer" };
        var rate = services.AddComponent<RateTool>();
        var gamecenter = services.AddComponent<GamecenterController>();
        gamecenter.LeaderboardCrystalIds = new GamecenterIDs { AndroidId = "leaderboard_crystals" };
        gamecenter.LeaderboardDistanceIds = new GamecenterIDs { AndroidId = "leaderboard_distance" };
        var fonts = services.AddComponent<FontsLocalization>();
        // Resources.Load finds this font only because BuildAssets registered it under the same
        // path. LanguageCodes and FontsNames pair up by index, so "ru" goes with "Cyrillic".
        fonts.defaultFont = Resources.Load<Font>("Fonts/Default");
        fonts.LanguageCodes = new List<string> { "en", "ru" };
        fonts.FontsNames = new List<string> { "Default", "Cyrillic" };
        var ads = services.AddComponent<AdsController>();
        s.Session = services.AddComponent<GameSession>();

        // UI root: controller, animator and the animation events proxy
        var root = new GameObject("UI");
        var ui = root.AddComponent<UIController>();
        s.UI = ui;
        // The animation events of the UI animator fire on this root. The proxy on the same object,
        // pointed at the controller, is what carries them on.
        var proxy = root.AddComponent<UIAnimationEventsProxy>();
        proxy.uiController = ui;
        // Each transition clip ends with the event the UI waits for. UINewSkinToIngame reuses
        // OnMainToIngameEnded rather than having an event of its own.
        ui.MainToIngameClip = Clip("UIMainToIngame", 0.5f, "OnMainToIngameEnded");
        ui.GameoverToIngameClip = Clip("UIGameoverToIngame", 0.5f, "OnGameoverToIngameEnded");
        ui.NewSkinToIngameClip = Clip("UINewSkinToIngame", 0.5f, "OnMainToIngameEnded");
        ui.ShowPauseClip = Clip("UIShowPause", 0.3f, "OnPauseShown");
        ui.HidePauseClip = Clip("UIHidePause", 0.3f, "OnPauseHidden");
        ui.IngameToGameoverClip = Clip("UIIngameToGameover", 0.5f, "OnIngameToGameoverEnded");
        ui.GameoverToMainClip = Clip("UIGameoverToMain", 0.5f, "OnGameoverToMainEnded");
        ui.PasueToMainClip = Clip("UIPauseToMain", 0.5f, "OnPauseToMainEnded");
        ui.IngameToLevelComleteClip = Clip("UIIngameToLevelComplete", 1f, "OnPreLevelCompleteEnded");
        ui.AdditionsButtonsShow = Clip("UIAdditionalButtonsShow", 0.3f);
        ui.AdditionsButtonsHide = Clip("UIAdditionalButtonsHide", 0.3f);
        // One controller on the root holds every UI clip. Idle is the only one that loops.
        // UICounterLabel is built with Host.Clip because it needs an event mid-clip:
        // LabelUnlockedInc at 0.5 s and OnLabelUnlockedEnded at 1 s.
        ui.anim = Animated(root, AnimatorUpdateMode.UnscaledTime,
            ui.MainToIngameClip, ui.GameoverToIngameClip, ui.NewSkinToIngameClip, ui.ShowPauseClip, ui.HidePauseClip,
            ui.IngameToGameoverClip, ui.GameoverToMainClip, ui.PasueToMainClip, ui.IngameToLevelComleteClip,
            ui.AdditionsButtonsShow, ui.AdditionsButtonsHide,
            Host.Clip("Idle", 1f, true),
            Clip("UIPauseCalldown", 3f, "OnPauseCalldownEnded"),
            Clip("UIScreenColorFade", 0.5f, "OnScreenColorFadeEnded"),
            Clip("UIScreenColorFill", 0.5f, "OnScreenColorFillEnded"),
            Clip("UIScreenFlash", 0.5f, "OnScreenFlashed"),
            Clip("UIFirstScreenToClaw", 0.5f, "OnFirstScreenFlashed"),
            Clip("UILevelCompleteToCollection1", 0.5f, "OnLevelCompleteToCollectionEnded"),
            Clip("UILevelCompleteToCollection2", 0.5f),
            Clip("UICollectionToSkinPage", 0.5f, "OnCollectionToSkinPageEnded"),
            Clip("UISkinPageToCollection", 0.5f, "OnSkinPageToCollectionEnded"),
            Host.Clip("UICounterLabel", 1f, false, Host.Event(0.5f, "LabelUnlockedInc"), Host.Event(1f, "OnLabelUnlockedEnded")));

        // The canvas is a root node on layer 5. The sun light and the confetti are plain
        // GameObjects outside the canvas.
        var canvasGo = Node("Canvas", null);
        ui.UICanvas = canvasGo.AddComponent<Canvas>();
        var canvas = canvasGo.transform;
        ui.uiSun = new GameObject("UISun").AddComponent<Light>();
        ui.ps_confetti = new GameObject("Confetti").AddComponent<ParticleSystem>();

        // in game
        var ingame = Node("Ingame", canvas);
        ui.ui_ingame = ingame;
        ui.btn_pause = Btn("btn_pause", ingame.transform, ui, "OnPauseClick");
        ui.ui_score = Node("Score", canvas);
        ui.lbl_score = Label("lbl_score", ui.ui_score.transform, "0");
        ui.ui_levelProgress = Node("LevelProgress", canvas);
        ui.lbl_levelProgress = Label("lbl_levelProgress", ui.ui_levelProgress.transform, "0");
        ui.img_levelProgressFill = Picture("img_levelProgressFill", ui.ui_levelProgress.transform);
        // The timer and direction labels are kept on the UIScene for GameScene to hand to the
        // GameController. The UI controller itself gets no reference to them.
        s.LblTimer = Label("lbl_timer", ingame.transform);
        s.LblDir = Label("lbl_dir", ingame.transform);
        var tutorial = Node("Tutorial", ingame.transform);
        ui.ui_tutorial = tutorial;
        Label("lbl_tutorial", tutorial.transform, "", "lbl_tutorial_swipe");
        // The tutorial has its own animator with two looping swipe clips, separate from the root
        // animator.
        Animated(tutorial, AnimatorUpdateMode.UnscaledTime, Host.Clip("TutorialSwipeLeft", 1f, true), Host.Clip("TutorialSwipeRight", 1f, true));
        ui.ui_pausecalldown = Node("PauseCalldown", canvas);
        Label("lbl_calldown", ui.ui_pausecalldown.transform, "3");

        // menu
        var menuGo = Node("Menu", canvas);
        var menu = menuGo.AddComponent<UIMenuController>();
        ui.uiMenu = menu;
        ui.ui_menu = menuGo;
        // Settings and Collection are created before the pause node because the pause sound and
        // music switches target the settings component.
        var settings = Node("Settings", canvas).AddComponent<UISettingsController>();
        var collection = Node("Collection", canvas).AddComponent<UICollection>();

        var pause = Node("Pause", ingame.transform);
        ui.ui_ingame_pause = pause;
        Btn("btn_resume", pause.transform, ui, "OnResumeClick");
        ui.btn_pause_menu = Btn("btn_pause_menu", pause.transform, ui, "OnPasueToMainClick");
        ui.btn_pause_collection = Btn("btn_pause_collection", pause.transform, ui, "OnCollectionClick", false);
        // The pause switches call the same OnSoundClick and OnMusicClick as the switches on the
        // settings screen.
        ui.btn_pause_sound = Switch("btn_pause_sound", pause.transform, settings, "OnSoundClick");
        ui.btn_pause_music = Switch("btn_pause_music", pause.transform, settings, "OnMusicClick");
        ui.PauseCrystalsPanel = CrystalPanel("PauseCrystals", pause.transform);

        var main = Node("Main", menuGo.transform);
        var gameover = Node("GameOver", menuGo.transform);
        ui.ui_menu_main = main;
        ui.ui_menu_gameover = gameover;
        menu.ui_main = main;
        menu.ui_gameover = gameover;
        // The main menu is split into top, mid and bottom groups. The mid group holds two play
        // groups, normal and free mode, each with a play button and an OnGachaClick button.
        menu.main_btns_top = Node("main_btns_top", main.transform).transform;
        menu.main_btns_mid = Node("main_btns_mid", main.transform).transform;
        menu.main_btns_bot = Node("main_btns_bot", main.transform).transform;
        menu.btns_play_group = Node("btns_play_group", menu.main_btns_mid).transform;
        Btn("btn_play", menu.btns_play_group, ui, "OnPlayClick");
        Btn("btn_gacha", menu.btns_play_group, menu, "OnGachaClick");
        menu.btns_play_group_freemode = Node("btns_play_group_freemode", menu.main_btns_mid).transform;
        Btn("btn_play_free", menu.btns_play_group_freemode, ui, "OnPlayClick");
        Btn("btn_main_skin", menu.btns_play_group_freemode, menu, "OnGachaClick");
        // Skin roll, add time, buy skin and rate are stored on the menu. btn_additional calls the
        // UI controller and is kept in no field.
        menu.btn_skinRoll = Btn("btn_skinRoll", menu.main_btns_mid, ui, "OnSkinsMachineClick");
        menu.btn_addTime_main = Btn("btn_addTime_main", menu.main_btns_bot, menu, "OnAddTimeClick");
        menu.btn_buySkin_main = Btn("btn_buySkin_main", menu.main_btns_bot, menu, "OnBuySkinClick");
        menu.btn_rate = Btn("btn_rate", menu.main_btns_bot, menu, "OnRateClick");
        Btn("btn_additional", menu.main_btns_bot, ui, "OnMainAddtitionalButtonsClick");
        menu.lbl_timesup = Label("lbl_timesup", main.transform, "", "lbl_timesup");

        // The game-over screen repeats the main layout with replay groups. Both replay buttons
        // call OnPlayGameoverClick, and btn_gacha_gameover exists only in the free-mode group.
        menu.go_btns_top = Node("go_btns_top", gameover.transform).transform;
        menu.go_btns_mid = Node("go_btns_mid", gameover.transform).transform;
        menu.go_btns_bot = Node("go_btns_bot", gameover.transform).transform;
        menu.btns_replay_group = Node("btns_replay_group", menu.go_btns_mid).transform;
        Btn("btn_replay", menu.btns_replay_group, ui, "OnPlayGameoverClick");
        Btn("btn_menu", menu.btns_replay_group, menu, "OnBackToMenuClick");
        menu.btns_replay_group_freemode = Node("btns_replay_group_freemode", menu.go_btns_mid).transform;
        Btn("btn_replay_free", menu.btns_replay_group_freemode, ui, "OnPlayGameoverClick");
        Btn("btn_menu_free", menu.btns_replay_group_freemode, menu, "OnBackToMenuClick");
        Btn("btn_gacha_gameover", menu.btns_replay_group_freemode, menu, "OnGachaClick");
        menu.btn_skinRoll_gameover = Btn("btn_skinRoll_gameover", menu.go_btns_mid, ui, "OnSkinsMachineClick");
        menu.btn_addTime_gameover = Btn("btn_addTime_gameover", menu.go_btns_bot, menu, "OnAddTimeClick");
        menu.btn_buySkin = Btn("btn_buySkin", menu.go_btns_bot, menu, "OnBuySkinClick");
        menu.btn_backToCollection = Btn("btn_backToCollection", menu.go_btns_bot, menu, "OnBackToCollectionClick");
        menu.lbl_gameover_hint = Label("lbl_gameover_hint", gameover.transform);
        menu.btn_everyplay_share = Btn("btn_everyplay_share", gameover.transform, menu, "OnEveryplayShare");
        menu.img_everyplay_thumb = Picture("img_everyplay_thumb", gameover.transform);

        menu.btns_top_left = Node("btns_top_left", menuGo.transform).transform;
        menu.btns_top_right = Node("btns_top_right", menuGo.transform).transform;
        menu.btn_settings = Btn("btn_settings", menu.btns_top_left, ui, "OnSettingsClick");
        Btn("btn_collection", menu.btns_top_left, ui, "OnCollectionClick", false);
        Btn("btn_leaderboards", menu.btns_top_left, gamecenter, "ShowLeaderboards");
        Btn("btn_achievements", menu.btns_top_left, gamecenter, "ShowAchievments");
        menu.btn_everyplay_recording = Switch("btn_everyplay_recording", menu.btns_top_right, menu, "OnEveryplayToggle");
        // Set false only on this switch. The other switches keep the ToggleButton default.
        menu.btn_everyplay_recording.AutoStateChangeOnClick = false;
        menu.btn_show_special = Btn("btn_show_special", menu.btns_top_right, menu, "OnShowSpecialClick");
        // a release build: the developer panel's button (skin time, unlocks, ads off unpaid) is hidden
        Btn("btn_dev", menu.btns_top_right, menu, "ShowDevPanel", null, false);
        // No target is given here. GameScene finds this button by name and wires it to
        // ShowSettings.
        Btn("btn_debug_settings", menu.btns_top_right, null, null);
        menu.img_shading = Picture("img_shading", menuGo.transform);
        menu.freeModeSkinContainer = new GameObject("FreeModeSkinContainer").transform;
        menu.uiCryFreemode = CrystalPanel("FreeModeCrystals", menuGo.transform);
        // Created inactive under Ingame with no handler. GameScene wires it to LevelComplete.
        menu.dev_btnwin = Btn("dev_btnwin", ingame.transform, null, null, null, false);

        // the skin timer, the title timer
        menu.uiTimer = Node("SkinTimer", menuGo.transform).AddComponent<UISkinTimer>();
        menu.uiTimer.lbl_time = Label("lbl_skin_time", menu.uiTimer.transform);
        menu.uiTimer.img_fill = Picture("img_skin_time", menu.uiTimer.transform);
        ui.lbl_TitleTimer = Node("TitleTimer", canvas).AddComponent<UITitleTimer>();
        ui.lbl_TitleTimer.lbl_time = Label("lbl_title_time", ui.lbl_TitleTimer.transform);

        // popups of the menu
        var skip = Node("PopupSkipSkin", canvas, false).AddComponent<UIPopupSkipSkin>();
        skip.lbl_time = Label("lbl_skip_time", skip.transform);
        skip.lbl_timeleft = Label("lbl_skip_timeleft", skip.transform, "", "lbl_skip_timeleft");
        skip.lbl_ready = Label("lbl_skip_ready", skip.transform, "", "lbl_skip_ready");
        skip.lbl_ready.gameObject.SetActive(false);
        skip.adsOn = Node("adsOn", skip.transform);
        skip.adsOff = Node("adsOff", skip.transform);
        Label("lbl_noads", skip.adsOff.transform, "", "lbl_skip_noads");
        skip.btn_ads = Btn("btn_skip_ads", skip.transform, skip, "OnSkipSkinClick");
        // The roll button starts hidden and calls the same OnSkipSkinClick as the ads button.
        skip.btn_roll = Btn("btn_skip_roll", skip.transform, skip, "OnSkipSkinClick", null, false);
        Btn("btn_skip_close", skip.transform, skip, "OnClose");
        menu.popup_skinSkip = skip;

        var offer = Node("PopupSpecialOffer", canvas, false).AddComponent<UIPopupSpecialOffer>();
        offer.lbl_list = Label("lbl_offer_list", offer.transform);
        // The offer items are created under a hidden parent, so they stay hidden even though each
        // label is itself active.
        var items = Node("offer_items", offer.transform, false).transform;
        offer.list = new[] { Label("offer_item0", items, "", "lbl_offer_item0"), Label("offer_item1", items, "", "lbl_offer_item1") };
        offer.priceText = Label("lbl_offer_price", offer.transform, "", "lbl_offer_price");
        offer.darkenColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        Btn("btn_buy_special", offer.transform, offer, "OnBuySpecialOfferClick");
        Btn("btn_special_close", offer.transform, offer, "OnClose");
        menu.popup_specialOffer = offer;

        var soon = Node("PopupComingSoon", canvas, false).AddComponent<UIPopup>();
        Label("lbl_comingsoon", soon.transform, "", "lbl_comingsoon");
        Btn("btn_comingsoon_close", soon.transform, soon, "OnClose");
        ui.popup_comingsoon = soon;

        // dev panel of the menu
        var dev = Node("DevPanel", canvas, false);
        menu.dev_panel = dev;
        // cb_immortality exists both here and on the SettingPanel. Session's click takes the first
        // active match in scene order, and DevPanel starts inactive, so a click reaches the
        // SettingPanel copy.
        foreach (var n in new[] { "ed_timeleft", "ed_maxtime", "ed_swipelen", "ed_notification_delay", "ed_ads_delay" }) Field(n, dev.transform);
        var group = Node("togglegroup", dev.transform).transform;
        foreach (var n in new[] { "cb_resetLevel", "cb_LockAllSkins", "cb_UnlockAllSkins" }) Check(n, group);
        foreach (var n in new[] { "cb_immortality", "cb_winbutton", "cb_spawnwholelevel", "cb_disablecolliders", "cb_disableads" }) Check(n, dev.transform);
        Btn("btn_dev_apply", dev.transform, menu, "DevApply");
        Btn("btn_dev_close", dev.transform, menu, "HideDevPanel");

        // first screen
        var first = Node("FirstScreen", canvas);
        ui.ui_firstScreen = first;
        Btn("btn_first_play", first.transform, ui, "OnInitialScreenPlayClick");
        Label("lbl_first", first.transform, "", "lbl_first_screen");

        // score labels
        ui.labelScore = Label("labelScore", ui.ui_score.transform);
        ui.labelHighScore = Label("labelHighScore", ui.ui_score.transform);
        ui.labelTotalCoinsCount = Label("labelTotalCoinsCount", ui.ui_score.transform);

        // settings
        settings.uiController = ui;
        // The settings screen has three switches, plus buttons that go to the settings component,
        // except btn_noads, which calls BuyNOADS on the purchase controller, and
        // btn_settings_back, which calls the UI controller.
        settings.btn_sound = Switch("btn_sound", settings.transform, settings, "OnSoundClick");
        settings.btn_music = Switch("btn_music", settings.transform, settings, "OnMusicClick");
        settings.btn_graphics = Switch("btn_graphics", settings.transform, settings, "OnGraphicsClick");
        settings.btn_restore = Btn("btn_restore", settings.transform, settings, "OnRestoreClick");
        settings.btn_noads = Btn("btn_noads", settings.transform, purchases, "BuyNOADS");
        Btn("btn_settings_rate", settings.transform, settings, "OnRateClick");
        Btn("btn_settings_collection", settings.transform, settings, "OnCollectionClick");
        Btn("btn_everyplay_account", settings.transform, settings, "OnEveryplayClick");
        Btn("btn_languages", settings.transform, settings, "OnLanguagesClick");
        Btn("btn_settings_back", settings.transform, ui, "OnSettingsBackClick");
        settings.cameraBgColor = new Color(0.2f, 0.2f, 0.3f);
        var langs = Node("PopupLanguages", settings.transform, false).AddComponent<UIPopupLanguages>();
        langs.btnsContriner = Node("languages", langs.transform);
        // Each language button passes its code to OnLanguageChangeClick. The codes are the same
        // ones listed in fonts.LanguageCodes, and the label shows the language's own name.
        foreach (var code in new[] { "en", "ru" })
        {
            var b = Btn("btn_" + code, langs.btnsContriner.transform, langs, "OnLanguageChangeClick", code);
            Label("lbl_" + code, b.transform, code == "en" ? "English" : "Русский");
        }
        Btn("btn_languages_close", langs.transform, langs, "OnClose");
        settings.popupLang = langs;
        ui.uiSettingsControl = settings;

        // collection
        collection.cameraBgColor = new Color(0.1f, 0.1f, 0.2f);
        // A world object outside the canvas, raised to y = 100, with its own animator for the
        // UICollectionShacker clip.
        collection.Container = new GameObject("CollectionContainer").transform;
        collection.Container.position = new Vector3(0, 100, 0);
        Animated(collection.Container.gameObject, AnimatorUpdateMode.UnscaledTime, Host.Clip("UICollectionShacker", 0.5f, false));
        // As with btn_collection, false here is the handler argument, not the active flag.
        collection.btn_back = Btn("btn_collection_back", collection.transform, collection, "OnBackClick", false);
        collection.btn_share = Btn("btn_collection_share", collection.transform, collection, "OnShareClick");
        collection.btn_gacha = Btn("btn_collection_gacha", collection.transform, collection, "OnRollClick");
        // GetComponent<RectTransform> finds one because Node always adds it. The same holds for
        // the pagination panel and the level-complete center.
        collection.counterPanel = Node("CounterPanel", collection.transform).GetComponent<RectTransform>();
        collection.lbl_totalCount = Label("lbl_totalCount", collection.counterPanel);
        collection.lbl_unlockedCount = Label("lbl_unlockedCount", collection.counterPanel);
        collection.img_everyplay_thumb = Picture("img_collection_thumb", collection.transform);
        collection.swipeCtrl = Node("SwipeControl", collection.transform).AddComponent<SwipeControl>();
        // A 0.1 swipe length and 2 × 2 pages of skins.
        collection.swipeLen = 0.1f;
        collection.PageWidth = 2;
        collection.PageHeight = 2;
        collection.LockedSkinMat = world.LockedSkinMat;
        collection.psUnlocking = new GameObject("psUnlocking").AddComponent<ParticleSystem>();
        collection.PaginationPanel = Node("Pagination", collection.transform).GetComponent<RectTransform>();
        Picture("page_bubble", collection.PaginationPanel);
        collection.SelectedSkinContainer = new GameObject("SelectedSkinContainer").transform;
        // SelectedSkinContainer gets an empty Unlocked child and its own non-looping unlock clip.
        new GameObject("Unlocked").transform.SetParent(collection.SelectedSkinContainer, false);
        Animated(collection.SelectedSkinContainer.gameObject, AnimatorUpdateMode.UnscaledTime, Host.Clip("UICollectionSkinUnlockContainer", 0.5f, false));
        // The prefab built once in BuildAssets is shared here.
        collection.crystalPanelPrefab = crystalPanelPrefab;
        // The collection's dev fields sit under a hidden DevSet node. The dev and apply buttons
        // next to it stay active.
        var devSet = Node("DevSet", collection.transform, false).transform;
        foreach (var n in new[] { "ed_max_speed", "ed_kLen", "ed_kVel", "ed_lastMouseDataSize" }) Field(n, devSet);
        collection.dev_set = devSet;
        Btn("btn_collection_dev", collection.transform, collection, "OnDevSettingClick");
        Btn("btn_collection_apply", collection.transform, collection, "OnApply");
        collection.share = collection.gameObject.AddComponent<ScreenshotShare>();
        var popupShare = Node("PopupShare", collection.transform, false).AddComponent<UIPopupShare>();
        popupShare.img_share_preview_raw = Node("img_share_preview", popupShare.transform).AddComponent<RawImage>();
        Btn("btn_share_ok", popupShare.transform, popupShare, "OnShare");
        Btn("btn_share_close", popupShare.transform, popupShare, "OnClose");
        collection.popupShare = popupShare;
        ui.uiCollection = collection;

        // skin page
        var page = Node("SkinPage", canvas).AddComponent<UISkinPage>();
        // The keys given here are the labels' starting localization keys.
        page.lbl_title = Label("lbl_skinpage_title", page.transform, "", "lbl_skin_PlayerCube");
        page.lbl_rating = Label("lbl_skinpage_rating", page.transform, "", "lbl_rating_easy");
        page.lbl_rarity = Label("lbl_skinpage_rarity", page.transform, "", "lbl_rarity_common");
        page.uiCrystal = CrystalPanel("SkinPageCrystals", page.transform);
        page.skinContainer = new GameObject("SkinPageContainer").transform;
        page.cameraBgColor = new Color(0.15f, 0.1f, 0.2f);
        // The play button passes true to OnPlayClick, unlike the other skin page buttons, which
        // pass nothing.
        page.btn_play = Btn("btn_skinpage_play", page.transform, page, "OnPlayClick", true);
        page.btn_buy = Btn("btn_skinpage_buy", page.transform, page, "OnBuyClick").transform;
        page.btn_share = Btn("btn_skinpage_share", page.transform, page, "OnShareClick");
        page.btn_back = Btn("btn_skinpage_back", page.transform, page, "OnBackClick");
        page.img_everyplay_thumb = Picture("img_skinpage_thumb", page.transform);
        page.shareSkin = page.gameObject.AddComponent<ScreenshotShareSkin>();
        ui.uiSkinPage = page;

        // new skin
        var newSkin = Node("NewSkin", canvas).AddComponent<UINewSkin>();
        newSkin.lbl_skinname = Label("lbl_newskin_name", newSkin.transform, "", "lbl_skin_PlayerCube");
        newSkin.lbl_rarity = Label("lbl_newskin_rarity", newSkin.transform, "", "lbl_rating_easy");
        // The new-skin screen shares the skip popup with the menu, and uses the click sound from
        // BuildAssets.
        newSkin.popup_skinSkip = skip;
        newSkin.sfx_newskin = click;
        newSkin.btns_play_group = Node("newskin_play_group", newSkin.transform);
        // Three buttons call the same OnPlayClick: the ads and no-ads buttons in one group, and
        // the first-play button in a separate group.
        newSkin.play_ads = Btn("btn_newskin_play", newSkin.btns_play_group.transform, newSkin, "OnPlayClick").transform;
        newSkin.play_noads = Btn("btn_newskin_play_noads", newSkin.btns_play_group.transform, newSkin, "OnPlayClick").transform;
        newSkin.btns_play_group_first = Node("newskin_play_group_first", newSkin.transform);
        Btn("btn_newskin_play_first", newSkin.btns_play_group_first.transform, newSkin, "OnPlayClick");
        Btn("btn_newskin_gacha", newSkin.transform, newSkin, "OnGachaClick");
        Btn("btn_newskin_collection", newSkin.transform, newSkin, "OnBackClick");
        ui.uiNewSkin = newSkin;

        // level complete
        var complete = Node("LevelComplete", canvas).AddComponent<UILevelComplete>();
        complete.lbl_skinname = Label("lbl_complete_skinname", complete.transform, "", "lbl_skin_PlayerCube");
        complete.center = Node("center", complete.transform).GetComponent<RectTransform>();
        complete.skinContainer = new GameObject("LevelCompleteSkin").transform;
        // The holder child is added before the container is moved under the level-complete node.
        // With false, the move keeps its local placement.
        new GameObject("holder").transform.SetParent(complete.skinContainer, false);
        complete.skinContainer.SetParent(complete.transform, false);
        complete.anim = Animated(complete.gameObject, AnimatorUpdateMode.UnscaledTime, Host.Clip("UILevelCompleteScreen", 1f, false));
        complete.uiCrystals = CrystalPanel("LevelCompleteCrystals", complete.transform);
        complete.newskinClip = click;
        ui.uiLevelComplete = complete;

        // skins machine
        var machine = Node("SkinsMachine", canvas).AddComponent<UISkinsMachineController>();
        machine.btn_back = Btn("btn_machine_back", machine.transform, ui, "OnSkinsMachineBackClick");
        machine.randomizer = machine.gameObject.AddComponent<SkinRandomizer>();
        // The randomizer is given a single first-skin ID, 300.
        machine.randomizer.FirstSkinsIDs = new[] { 300 };
        machine.skinContainer = new GameObject("MachineSkin").transform;
        machine.skinContainer.SetParent(machine.transform, false);
        var claw = new GameObject("Claw").AddComponent<UIClaw>();
        claw.transform.SetParent(machine.transform, false);
        claw.skinContainer = new GameObject("ClawHolder").transform;
        claw.skinContainer.SetParent(claw.transform, false);
        // Grab1 and Grab2 each last 2 s, with OnClawDown at 1 s and OnGrabEnded at the end. Only
        // Idle loops.
        claw.anim = Animated(claw.gameObject, AnimatorUpdateMode.UnscaledTime, Host.Clip("Idle", 1f, true),
            Host.Clip("Grab1", 2f, false, Host.Event(1f, "OnClawDown"), Host.Event(2f, "OnGrabEnded")),
            Host.Clip("Grab2", 2f, false, Host.Event(1f, "OnClawDown"), Host.Event(2f, "OnGrabEnded")));
        machine.claw = claw;
        ui.uiSkinsMachineCotrnol = machine;

        // the debug settings panel of GameController (ed_*/cb_*)
        var panel = Node("SettingPanel", canvas);
        s.SettingPanel = panel;
        foreach (var n in new[] { "ed_player_speed", "ed_spawn_prob", "ed_spawn_min_gap", "ed_spawn_min_trurn_space", "ed_player_swipe_len" }) Field(n, panel.transform);
        Check("cb_immortality", panel.transform);
        Check("cb_shadows", panel.transform);

        // The UI controller has no GameController yet. GameScene.Build sets it right after
        // creating one.
        ui.gameController = null;
        return s;
    }
}
