/*
 * GrabSkin stores the skin and plays either "Grab1" or "Grab2". OnClawDown reparents the skin
 * under the claw, and OnGrabEnded starts the screen color fill.
 */
using UnityEngine;

public class UIClaw : MonoBehaviour {

	public Animator anim;
	public Transform skinContainer;

	Transform skin;
	bool isHackedAnim;

	public void Reset() {
		anim.Play("Idle");
	}


	public void GrabSkin( Transform _skin ) {
		skin = _skin;


		// The upper bound of the integer Random.Range is exclusive, so rnd is 1 or 2. A value of 1
		// marks the variant that needs a fixed local position.
		int rnd = Random.Range(1,3);
		isHackedAnim = rnd == 1;

		anim.Play("Grab" + rnd);
	}

	//ANIMATIONS
	public void OnClawDown() {
		if ( !skin ) return;

		// Passing true keeps the world position during reparenting, and the rotation is set
		// afterwards.
		skin.SetParent(skinContainer, true);
		skin.transform.localRotation = Quaternion.Euler(0, 45,0);

		if ( isHackedAnim )
			skin.transform.localPosition = new Vector3(0.010f, -1.033f, 0.22f);

	}

	public void OnGrabEnded() {

		UIController.Instance.anim.Play("UIScreenColorFill");

	}
}
