/*
 * Sets the attached Image's sprite to AndroidSprite on start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlatfromSkinnedImage : MonoBehaviour {

	public Sprite AndroidSprite;
	public Sprite IosSprite;

	void Start()
	{
		GetComponent<Image>().sprite = AndroidSprite;
	}
}
