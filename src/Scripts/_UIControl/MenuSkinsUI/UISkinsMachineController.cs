using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// the claw machine: picks the next skin among the locked ones, the claw grabs it, and when the screen fill
// ends (UIAnimationEventsProxy.OnScreenColorFillEnded) the pick becomes the main skin and the new skin screen shows it
public class UISkinsMachineController : MonoBehaviour
{
    public UIClaw claw;
    public Transform skinContainer;
    public SkinRandomizer randomizer;
    public Button btn_back;

    Player pick;
    Player skinView;
    bool isGrabPending;

    public void Init(bool fromCollection)
    {
        UIController ui = UIController.Instance;
        ui.Screen = UIController.SCREEN_MACHINE;
        if (fromCollection)
        {
            // what the main menu to machine transition hides, the collection leaves shown
            ui.ui_menu.SetActive(false);
            ui.ui_score.SetActive(false);
            ui.ui_levelProgress.SetActive(false);
            ui.uiNewSkin.gameObject.SetActive(false);
        }

        RemoveSkinView();
        pick = null;
        isGrabPending = false;

        // the first skin must be picked: there is nothing to go back to
        if (btn_back)
        {
            btn_back.gameObject.SetActive(GameSession.Instance.MainSkinPrefab != null);
        }

        if (!randomizer)
        {
            randomizer = GetComponent<SkinRandomizer>();
        }
        randomizer.Init(GetLockedSkins());
        pick = randomizer.GetNextSkin();
        if (!pick)
        {
            return;
        }

        skinView = ui.SpawnSkinForUI(pick, skinContainer);
        isGrabPending = true;
        if (gameObject.activeInHierarchy)
        {
            Grab();
        }
    }

    // the main skin is not picked again while another locked skin is left
    List<Player> GetLockedSkins()
    {
        SkinsManager skinsManager = GameController.Instance.skinsController;
        skinsManager.LoadPlayerPrefabsFromFolder();

        Player mainSkin = GameSession.Instance.MainSkinPrefab;
        List<Player> locked = new List<Player>();
        foreach (Player skin in skinsManager.playerPrefabs)
        {
            if (!skin.IsUnlocked && (!mainSkin || skin.ID != mainSkin.ID))
            {
                locked.Add(skin);
            }
        }
        if (locked.Count == 0 && mainSkin && !mainSkin.IsUnlocked)
        {
            locked.Add(mainSkin);
        }
        return locked;
    }

    // Init may come while the machine is hidden (from the collection): the claw starts once it is shown
    private void OnEnable()
    {
        if (isGrabPending)
        {
            Grab();
        }
    }

    void Grab()
    {
        isGrabPending = false;
        if (skinView)
        {
            claw.GrabSkin(skinView.transform);
        }
    }

    public void OnSkinUnlocked()
    {
        if (!pick)
        {
            return;
        }
        Player newSkin = pick;
        pick = null;
        randomizer.Save();

        GameSession.Instance.SetNewSkin(newSkin);
        UIController.Instance.ShowNewSkinScreen();
        UIController.Instance.uiNewSkin.Init(newSkin);
    }

    public void Unload(bool unloadPlayerPrefabs)
    {
        isGrabPending = false;
        pick = null;
        RemoveSkinView();
        if (claw)
        {
            claw.Reset();
        }
        if (unloadPlayerPrefabs)
        {
            GameController.Instance.skinsController.UnloadPlayerPrefabs();
        }
    }

    void RemoveSkinView()
    {
        if (skinView)
        {
            Destroy(skinView.gameObject);
        }
        skinView = null;
    }
}
