// The start: does the host's (Unity's) part and no more -- project settings, assets, the scene,
// the frame loop and the device -- and runs the commands a player gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

public class Session
{
    public readonly string SaveFolder;
    public World World;
    public GameController Game;
    // the time server SocketClient asks (SocketClient.NtpHost and NtpPort), one for the process on a free port
    // of this machine: null when none can be bound; a fresh start sets its clock back to this machine's
    public static NtpServer Ntp;

    public Session(string saveFolder, bool fresh) : this(saveFolder, fresh, false)
    {
    }

    // splash: start as the built game does, from the splash scene that loads the game scene by name
    public Session(string saveFolder, bool fresh, bool splash)
    {
        // The path is resolved once against the current directory.
        SaveFolder = Path.GetFullPath(saveFolder);
        // A fresh start deletes the whole folder, saved PlayerPrefs included. Otherwise an earlier
        // run's save is kept.
        if (fresh && Directory.Exists(SaveFolder))
        {
            Directory.Delete(SaveFolder, true);
        }
        Directory.CreateDirectory(SaveFolder);

        // Host.Reset comes first, so the layers, tags, assets and scenes below are registered on a
        // reset host.
        Host.Reset(SaveFolder);
        ProjectSettings();
        SocketClient.NtpHost = "127.0.0.1";
        // The server is started once per process and reused by later sessions. Port 0 lets the
        // system choose a free port. If none can be bound, Ntp stays null and SocketClient's port
        // is left as it was.
        if (Ntp == null) Ntp = NtpServer.Start(System.Net.IPAddress.Loopback, 0);
        if (Ntp != null) SocketClient.NtpPort = Ntp.Port;
        // Only a fresh start zeroes the clock offset. Without --fresh, a later session in the same
        // process keeps whatever shift the time server already has.
        if (Ntp != null && fresh) Ntp.Offset = TimeSpan.Zero;

        // Assets are built before any scene loads, because UIScene.Build loads the fonts and uses
        // the prefab that BuildAssets registers.
        using (Host.Assets())
        {
            World.BuildAssets();
            UIScene.BuildAssets();
        }
        Action game = () =>
        {
            World = World.Build();
            var ui = UIScene.Build(World);
            Game = GameScene.Build(World, ui);
        };
        // With the splash, frames run until the splash screen loads the scene registered as
        // GameSceneName and the lambda sets Game.
        if (splash)
        {
            Host.RegisterScene(SplashScene.Name, SplashScene.Build);
            Host.RegisterScene(SplashScene.GameSceneName, game);
            Host.LoadScene(SplashScene.Build);
            while (Game == null) Host.Frame();
        }
        else
        {
            Host.LoadScene(game);
        }
        Host.Frame();
    }

    /// <summary>
    /// Layer 5 is "UI", the layer Node in UIScene gives every UI object.
    /// </summary>
    static void ProjectSettings()
    {
        Host.DefineLayer(0, "Default");
        Host.DefineLayer(5, "UI");
        Host.DefineLayer(8, "Players");
        Host.DefineLayer(9, "Rows");
        Host.DefineLayer(10, "Ground");
        Host.DefineLayer(11, "UILight");
        Host.DefineTags("Player", "Platform", "DeathTrigger", "PlayerTrigger", "CameraTrigger", "Coin", "MainCamera");
    }

    // one command: wait S | click NAME | swipe left|right | key KEYCODE | answer yes|no | type NAME TEXT |
    // app pause|resume | net on|off | show [world]
    public void Do(string command)
    {
        // The command is split into at most two parts, so everything after the verb, spaces
        // included, stays one argument, as "type NAME TEXT" needs.
        var parts = command.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "wait":
                // Seconds are parsed in invariant culture, so "0.5" reads the same on any locale.
                // A bad number throws.
                Host.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                break;
            case "click":
                Click(arg);
                break;
            case "swipe":
                // Any argument other than "left" swipes right.
                Swipe(arg == "left" ? -1 : 1);
                break;
            case "key":
                // Key names are matched case-insensitively. An unknown name throws.
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
                // Key down and key up are sent in separate frames, so each is seen as its own key
                // event.
                Host.SetKey(key, true);
                Host.Frame();
                Host.SetKey(key, false);
                Host.Frame();
                break;
            case "answer":
                // A frame runs whether or not a dialog was answered.
                if (!BaseAndroidPopup.AnswerNewest(arg == "yes")) Console.WriteLine("no dialog is open");
                Host.Frame();
                break;
            case "app":
                Host.ApplicationPause(arg == "pause");
                Host.Frame();
                break;
            case "type":
                Type(arg);
                break;
            case "net":
                Host.SetInternet(arg == "on");
                Host.Frame();
                break;
            case "show":
                if (arg == "world") Console.Write(WorldView.Describe());
                break;
            default:
                // An unknown verb throws and ends the run.
                throw new ArgumentException("unknown command: " + command);
        }
    }

    // the event system: the active, interactable Button of that name; else a tap on that object's collider
    void Click(string name)
    {
        foreach (var go in Host.SceneObjects())
        {
            // The first object of that name in scene order that can take the click wins. An
            // inactive or unclickable match is passed over for a later object of the same name.
            if (go.name != name || !go.activeInHierarchy) continue;
            var button = go.GetComponent<Button>();
            if (button != null && button.isActiveAndEnabled && button.interactable)
            {
                button.onClick.Invoke();
                Host.Frame();
                return;
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null && toggle.isActiveAndEnabled && toggle.interactable)
            {
                toggle.isOn = !toggle.isOn;
                Host.Frame();
                return;
            }
            // An object that has a Button which can't be clicked is never tapped through its
            // collider.
            if (button == null && go.GetComponent<Collider>() != null && Drawn(go))
            {
                Host.Tap(go);
                Host.Frame();
                return;
            }
        }
        Console.WriteLine("nothing to click: " + name);
    }

    // a finger reaches a collider only where the object is drawn (a hidden player keeps its collider)
    static bool Drawn(GameObject go)
    {
        // Any visible renderer on the object or its children counts. With none, there is no tap.
        foreach (var r in go.GetComponentsInChildren<Renderer>())
        {
            if (r.isVisible) return true;
        }
        return false;
    }

    // typing into an active input field
    void Type(string arg)
    {
        // The first word is the field name and the rest is its text. With no text, the field is
        // cleared.
        var parts = arg.Split(new[] { ' ' }, 2);
        foreach (var go in Host.SceneObjects())
        {
            var field = go.GetComponent<InputField>();
            if (go.name == parts[0] && field != null && field.isActiveAndEnabled)
            {
                field.text = parts.Length > 1 ? parts[1] : "";
                Host.Frame();
                return;
            }
        }
        Console.WriteLine("no input field: " + parts[0]);
    }

    // a finger drag across a third of the screen over a few frames
    void Swipe(int direction)
    {
        // The drag starts at the screen centre, moves six steps of 5% of the width, then releases
        // at 30%. On a 1080-pixel-wide screen that is 54 px per frame, released 324 px from the
        // centre.
        float x = Screen.width / 2f, y = Screen.height / 2f;
        Host.SetMouse(x, y, true);
        Host.Frame();
        for (int i = 1; i <= 6; i++)
        {
            Host.SetMouse(x + direction * Screen.width * 0.05f * i, y, true);
            Host.Frame();
        }
        Host.SetMouse(x + direction * Screen.width * 0.3f, y, false);
        Host.Frame();
    }

    public string Block()
    {
        var sb = new StringBuilder();
        var ui = UIController.Instance;
        var game = GameController.Instance;
        sb.AppendLine("screen: " + (ui != null ? ui.Screen : "-"));
        if (game != null)
        {
            // PlayerPrefs.GetInt gives 0 when no high score is stored.
            sb.AppendLine("score: " + game.Score + " (best " + PlayerPrefs.GetInt(GameController.PREFS_HIGHSCORE) + ")");
            var p = game.player;
            if (p)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "player: {0} (id {1}) {2}, col {3}, at {4}, speed {5:0.##}, time scale {6:0.##}",
                    p.Label, p.ID, p.IsDead ? "dead" : (game.IsGamePaused ? "waiting" : "running"), p.CurrentCol,
                    p.transform.position, p.Speed, Time.timeScale));
            }
        }
        foreach (var d in BaseAndroidPopup.Open) sb.AppendLine("dialog: " + d.title + " | " + d.message + " [" + string.Join(" / ", d.buttons) + "]");
        var buttons = new List<string>();
        foreach (var go in Host.SceneObjects())
        {
            var b = go.GetComponent<Button>();
            if (b != null && b.isActiveAndEnabled && b.interactable) buttons.Add(go.name);
        }
        sb.AppendLine("buttons: " + string.Join(", ", buttons));
        var toggles = new List<string>();
        foreach (var go in Host.SceneObjects())
        {
            var t = go.GetComponent<ToggleButton>();
            if (t != null && t.isActiveAndEnabled) toggles.Add(go.name + (t.IsON ? " on" : " off"));
        }
        if (toggles.Count > 0) sb.AppendLine("toggles: " + string.Join(", ", toggles));
        sb.AppendLine("texts:");
        foreach (var go in Host.SceneObjects())
        {
            var t = go.GetComponent<Text>();
            if (t != null && t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text))
            {
                var fonts = FontsLocalization.Instance;
                // A font is named only when it differs from the localization's default font.
                string font = t.font != null && fonts != null && t.font != fonts.defaultFont ? " [font " + t.font.name + "]" : "";
                sb.AppendLine("  " + go.name + ": " + t.text.Replace("\n", " / ") + font);
            }
        }
        return sb.ToString();
    }

    // PlayerPrefs are written at quit, as on a device
    public void Quit()
    {
        PlayerPrefs.Save();
    }
}
