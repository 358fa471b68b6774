// The start (host side): GameController, created last in the scene so that it wakes after the objects
// it reaches, wired to the world and the UI as the inspector would.
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

public static class GameScene
{
    /// <summary>
    /// Builds the GameController in four steps: it creates the component, copies in references from
    /// the world and the UI, then points the UI, session, skins and environment back at it, and
    /// finally wires the buttons whose handlers live on it. Build needs the World and UIScene
    /// already built, since every reference comes from them.
    /// </summary>
    public static GameController Build(World world, UIScene ui)
    {
        var game = new GameObject("GameController").AddComponent<GameController>();
        game.uiController = ui.UI;
        game.ui_settingPanel = ui.SettingPanel;
        game.skinsController = world.Skins;
        game.envController = world.Environment;
        game.session = ui.Session;
        game.Spawn = world.Spawner;
        game.SkyCamera = world.SkyCamera;
        game.mainCamera = world.CameraFollower;
        game.objFader = world.ObjectsFader;
        game.LockedSkinMat = world.LockedSkinMat;
        game.skinsContainer = world.SkinsContainer;
        game.Title = world.Title;
        game.ui_lbl_timer = ui.LblTimer;
        game.ui_lbl_dir = ui.LblDir;
        game.psPlayerRestart = world.PlayerRestart;
        game.psPlayerRestartEnd = world.PlayerRestartEnd;
        game.playerPos = world.PlayerPos;

        // These back-references close the loop. UIScene.Build leaves ui.UI.gameController null, so
        // this is the step that gives the UI, the session, the skins and the environment this
        // controller.
        ui.UI.gameController = game;
        ui.Session.gc = game;
        world.Skins.gameController = game;
        world.Environment.gameController = game;

        // the buttons that reach GameController
        var panel = ui.SettingPanel.transform;
        // UIScene puts only input fields and checks on the setting panel. The apply, save and
        // close buttons are created here, because their target exists only once the controller
        // does.
        Wire(panel, "btn_settings_apply", game, "applySettings");
        Wire(panel, "btn_settings_save", game, "saveSettings");
        Wire(panel, "btn_settings_close", game, "closeSettingsPanel");
        // UIScene creates btn_debug_settings active but with no target. Finding it by name and
        // wiring its click is what makes it reach ShowSettings.
        var debug = GameObject.Find("btn_debug_settings").GetComponent<Button>();
        Host.Wire(debug.onClick, game, "ShowSettings");
        // UIScene creates dev_btnwin inactive under the in-game node and leaves its click unwired.
        // Its click to LevelComplete is added here.
        var win = ui.UI.uiMenu.dev_btnwin;
        Host.Wire(win.onClick, game, "LevelComplete");
        return game;
    }

    /// <summary>
    /// Each button gets a RectTransform and an Image before its Button. SetParent with false keeps
    /// its local placement under the parent.
    /// </summary>
    static void Wire(Transform parent, string name, Component target, string method)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.AddComponent<Image>();
        Host.Wire(go.AddComponent<Button>().onClick, target, method);
    }
}
