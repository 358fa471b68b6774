/*
 * Drives a row of crystal images that show a skin's collected crystals. Init lights the crystals
 * collected earlier and queues the newly collected ones. Each PlayUnlockAnims call starts the
 * unlock animation and sound for the next queued crystal, and once none remain it invokes the
 * callback given to Init. PlayUnlockParticleEffect moves the single particle system onto a chosen
 * crystal.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPanelCrystals : MonoBehaviour
{
	public Image[] Crystals;
	public Sprite spr_crystal;
	public Sprite spr_crystal_off;
	public ParticleSystem psCrystal;
	int waitingUnlocks;
    int unlockedBefore;
    int nextUnlockIndex;
    public bool NotifyEnabled;
    Action callback;
    public AudioClip[] Sounds;
    public AudioSource audioSrc;

    void Awake()
	{
		// Tells each crystal's animation proxy its position in the array.
		for (int i = 0; i < Crystals.Length; i++)
		{
			var proxy = Crystals[i].GetComponent<UIAnimationCrystalProxy>();
			if (proxy != null)
				proxy.index = i;
		}
	}

	public int WaitingUnlocks
	{
		get { return waitingUnlocks; }
	}

    public void Init(Player _skin, bool noanim = false, Action OnUnlockAnimsEnded = null)
    {
        callback = OnUnlockAnimsEnded;
        // Example: max 3 and before 1 gives 2 waiting unlocks with 1 crystal already lit; with
        // noanim, all 3 are lit at once.
        if (noanim)
            waitingUnlocks = 0;
        else
            waitingUnlocks = (int)_skin.CollectedCrystalsMax - (int)_skin.CollectedCrystalsBefore;

        unlockedBefore = (int)_skin.CollectedCrystalsMax - waitingUnlocks;
        // Recording the new count here means a second Init for the same skin queues nothing.
        _skin.CollectedCrystalsBefore = _skin.CollectedCrystalsMax;

        nextUnlockIndex = unlockedBefore;
        var max = GameController.Instance.skinsController.CrystalsCountPerLevel;
        // Loops to CrystalsCountPerLevel rather than Crystals.Length, so the array must hold at
        // least that many images.
        for (int i = 0; i < max; i++)
        {
            UpdateSprite(i, i < unlockedBefore);
            Animator anim = Crystals[i].GetComponent<Animator>();
            if (anim)
            {
                anim.Play("Idle", 0, 0);
            }
        }
        if (psCrystal)
        {
            psCrystal.Stop();
            psCrystal.Clear();
        }
    }

    public void UpdateSprite(int index, bool isUnlocked)
    {
        Crystals[index].sprite = isUnlocked ? spr_crystal : spr_crystal_off;
    }

	public void PlayUnlockAnims()
	{
		// After every queued crystal has played, the next call invokes the Init callback instead.
		if (waitingUnlocks <= 0)
		{
            if (callback != null)
                callback();
			return;
		}

		Crystals[nextUnlockIndex].GetComponent<Animator>().Play("CrystalUnlock", 0, 0);
        if (Sounds != null && Sounds.Length > nextUnlockIndex)
            SfxController.PlaySound(Sounds[nextUnlockIndex], audioSrc);
        waitingUnlocks--;
        nextUnlockIndex++;
    }

    public void PlayUnlockParticleEffect(int index)
    {
        if (!psCrystal)
            return;
        
        psCrystal.gameObject.SetActive(true);
        psCrystal.transform.SetParent(Crystals[index].transform, true);
        psCrystal.transform.localPosition = new Vector3(-5, 10, -100);
        psCrystal.Stop();
        psCrystal.Play();
    }
}
