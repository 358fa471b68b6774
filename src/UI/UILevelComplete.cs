/*
 * Shows a level-complete screen for a newly obtained skin. Init spawns a display copy of the skin,
 * saves and swaps the main camera background, hides game objects and plays the screen animation,
 * then schedules the crystal unlock animations or the move to the collection screen. Update keeps
 * the skin container aligned with the center marker every frame. Unload restores what Init
 * changed, and the initialized flag pairs each Init with one Unload.
 */
using SmartLocalization.Editor;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UILevelComplete : MonoBehaviour {

  public Color bgColor = Color.red;

  public Text lbl_skinname;
  public RectTransform center;
  public Transform skinContainer;
  [NonSerialized]
  public Player CurSkinView;

  public Animator anim;

  public UIPanelCrystals uiCrystals;


  public AudioClip newskinClip;



  private bool offsetFound = false;
  private Vector3 skinPosOffset;

  private Color prevCameraColor;

  private bool initialized = false;

  /// <summary>
  /// Repeat calls do nothing until Unload clears the flag.
  /// </summary>
  public void Init(Player skin) {
    if (initialized) return;
    initialized = true;

    lbl_skinname.text = skin.Label;
    lbl_skinname.GetComponent<LocalizedText>().ChangeKey("lbl_skin_" + skin.name, true);

    if (CurSkinView)
      Destroy(CurSkinView.gameObject);

    CurSkinView = GameController.Instance.uiController.SpawnSkinForUI(skin, skinContainer.GetChild(0), true);
    CurSkinView.name = "Skin";

    // Saved so Unload can put the original background back.
    prevCameraColor = Camera.main.backgroundColor;
    Camera.main.backgroundColor = bgColor;
    GameController.Instance.HideAllGameobjects();


    anim.enabled = true;
    anim.Play("UILevelCompleteScreen", 0, 0);

    uiCrystals.Init(skin, false, () => {
      StartCoroutine(Timer.Start(0.5f, false, goToCollection));
    });

    // With unlocks pending they start after 0.5s; otherwise the collection transition starts after
    // 2s.
    if (uiCrystals.WaitingUnlocks > 0)
      StartCoroutine(Timer.Start(0.5f, false, uiCrystals.PlayUnlockAnims));
    else
      StartCoroutine(Timer.Start(2f, false, goToCollection));

    SfxController.PlaySound(newskinClip);

  }


  private void goToCollection() {
    UIController.Instance.anim.Play("UILevelCompleteToCollection1");
  }



  void Update() {
    if (!offsetFound) {
      offsetFound = true;
      // Computed on the first frame only. Example: container (5,3,0), center (2,1,0) gives offset
      // (0,2,0), so the container follows the center's x exactly and stays 2 units above it.
      skinPosOffset = skinContainer.transform.localPosition - skinContainer.transform.parent.InverseTransformPoint(center.transform.position);
      skinPosOffset.x = 0;
    }
    skinContainer.transform.localPosition = (skinPosOffset + skinContainer.transform.parent.InverseTransformPoint(center.transform.position));

  }



  public void Unload(bool full = false) {
    // A full unload destroys the skin view even if Init never ran; a partial one keeps it.
    if (CurSkinView && full)
      Destroy(CurSkinView.gameObject);

    if (!initialized) return;
    initialized = false;

    Camera.main.backgroundColor = prevCameraColor; 
    GameController.Instance.mainCamera.enabled = true;
    GameController.Instance.ShowGameobjects();

    anim.enabled = false;
  }
}
