/*
 * Each public method either forwards to a member of the assigned UIController or plays a follow-up
 * step, so that the end of a panel transition can trigger the next piece of UI setup. uiController
 * must be set before any of these methods are called.
 */
using UnityEngine;

/// <summary>
/// анимки показать/скрыть панели
/// </summary>


public class UIAnimationEventsProxy : MonoBehaviour {

	public UIController uiController;


	public void OnMainToIngameEnded() {
		uiController.setupMainToIngameAfter();
	}

	public void OnPauseHidden() {
		uiController.setupPauseHideAfter();
	}

	public void OnPauseShown() {
		uiController.setupPauseShowAfter();
	}

	public void OnIngameToGameoverEnded() {
		uiController.setupIngameToGameoverAfter();
	}

	public void OnGameoverToMainEnded() {
		uiController.setupGameoverToMainAfter();
	}

	public void OnGameoverToIngameEnded() {
		uiController.setupGameoverToIngameAfter();
	}

	public void OnPauseToMainEnded() {
		uiController.setupPauseToMainAfter();
	}

	public void OnScreenColorFillEnded() {
		uiController.uiSkinsMachineCotrnol.OnSkinUnlocked();
	}

	public void OnScreenColorFadeEnded() {
	}

	public void OnScreenFlashed() {
		uiController.SwitchMenuTOMainSkin();
	}

	public void OnPreLevelCompleteEnded() {
		uiController.setupIngameToLevelcompleteAfter();
	}

	/// <summary>
	/// This moves on to the second half of the level-complete transition, then opens the collection
	/// with levelComplete set to true.
	/// </summary>
	public void OnLevelCompleteToCollectionEnded() {
		uiController.anim.Play("UILevelCompleteToCollection2");

		uiController.OnCollectionClick(levelComplete:true);
	}

	public void OnCollectionToSkinPageEnded() {
		uiController.uiSkinPage.OnFromCollectionAnimEnded();

	}

	/// <summary>
	/// The skin page is hidden before the collection is activated.
	/// </summary>
	public void OnSkinPageToCollectionEnded() {
		uiController.uiSkinPage.gameObject.SetActive(false);
		uiController.uiCollection.MakeActive();
	}

	/// <summary>
	/// Increments the unlocked-skins label once per call. OnLabelUnlockedEnded runs the follow-up
	/// when the counter finishes.
	/// </summary>
	public void LabelUnlockedInc() {
		uiController.uiCollection.IncLblUnlockedSkinsCount();
	}

	public void OnLabelUnlockedEnded() {
		uiController.uiCollection.OnCounterAnimEnded();
	}

	public void OnFirstScreenFlashed() {
		uiController.OnSkinsMachineClick();
	}

	/// <summary>
	/// Hands control back to UIController when the pause countdown finishes.
	/// </summary>
	public void OnPauseCalldownEnded() {
		uiController.OnPauseCalldownEnded();
	}
}
