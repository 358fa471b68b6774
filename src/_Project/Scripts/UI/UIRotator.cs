/*
 * Spins the transform about its up axis at RotSpeed degrees per unscaled second.
 */
using UnityEngine;

public class UIRotator : MonoBehaviour {

	public float RotSpeed = 15;
	void Update () {

		transform.Rotate(Vector3.up * RotSpeed * Time.unscaledDeltaTime);
	}
}
