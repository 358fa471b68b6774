using UnityEngine;

/// <summary>
/// анимки в падении и спрайты в повторном тапе на монетках
/// </summary>


public class UIAnimationCrystalProxy : MonoBehaviour {

	/// <summary>
	/// Animation events call these methods; index selects the crystal in panelCry they act on.
	/// </summary>
	public UIPanelCrystals panelCry;

	public int index;
	
	public void PlayParticleEffect() {
		panelCry.PlayUnlockParticleEffect(index);
	}


	public void PlayNextUnlock() {
		panelCry.UpdateSprite(index, true);
		panelCry.PlayUnlockAnims();
	}
}
