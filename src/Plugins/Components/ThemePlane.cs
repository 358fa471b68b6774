/*
 * Picks a random local offset for a background object in the plane theme, based on the travel
 * direction and the Euler rotation that goes with it. Each known pair of direction and rotation
 * sets two segments, one for the floor and one for the ceiling. The code then chooses one segment
 * and returns a point along it. If the pair matches no branch, all four endpoints stay
 * Vector3.zero, so the result is zero whatever the random values are.
 */
using UnityEngine;


public class ThemePlane : Theme
{
	public ThemePlane ()
	{
	}

	/// <summary>
	/// Randomizer.value is read twice. The first read chooses the segment: below 0.4 gives the
	/// floor pair, otherwise the ceiling pair. The second read is the Lerp fraction. For example,
	/// Direction right with rotation zero on the ceiling pair (0,0,6)→(0,-4,12) at fraction 0.5
	/// gives (0,-2,9).
	/// </summary>
	override public Vector3 GetBgObjectPosOffset( Vector3 Direction, Vector3 DirRotationEuler ) {
		Vector3 V0 = Vector3.zero;

		//floor - ceil
		Vector3 pos_f_RU_1 = V0, pos_f_RU_2 = V0, pos_c_RU_1 = V0, pos_c_RU_2 = V0;


		// Each Direction has only two accepted rotations. Any other rotation for that direction
		// leaves the zero defaults in place.
		if ( Direction == Vector3.right ) {
			if (DirRotationEuler == Vector3.zero) {
				//RIGHT (horizontal)

				pos_f_RU_1 = new Vector3(0, 0f, -6);
				pos_f_RU_2 = new Vector3(0, -2, -4);

				pos_c_RU_1 = new Vector3(0, 0f, 6);
				pos_c_RU_2 = new Vector3(0, -4, 12);
			} else if (DirRotationEuler == new Vector3(-90, 0, 0)) {
				//bg case 7
				pos_f_RU_1 = new Vector3(0, 3f, -6);
				pos_f_RU_2 = new Vector3(0, 5, -9);

				//bg case 8
				pos_c_RU_1 = new Vector3(0, -5f, 0);
				pos_c_RU_2 = new Vector3(0, -8, -.5f);
			}
		} else if ( Direction == Vector3.back ) {			
			//BACK (front)
			if (DirRotationEuler == new Vector3(0, 90, 0)) {
				pos_f_RU_1 = new Vector3(0, -5, -5);			
				pos_f_RU_2 = new Vector3(0, -1, -6);

				pos_c_RU_1 = new Vector3(0, -3, 10);
				pos_c_RU_2 = new Vector3(0, 0, 6);
			} else if (DirRotationEuler == new Vector3(-90, 90, 0)) {
				pos_f_RU_1 = new Vector3(0, 4, -4.5f);
				pos_f_RU_2 = new Vector3(0, 3, -5);

				pos_c_RU_1 = new Vector3(0, -10, 0);
				pos_c_RU_2 = new Vector3(0, -5, -2.5f);
			}
		} else if ( Direction == Vector3.forward ) {
			//FORWARD (back)
			if (DirRotationEuler == new Vector3(0, -90, 0)) {
				pos_f_RU_1 = new Vector3(0, 0, 8);
				pos_f_RU_2 = new Vector3(0, -3, 5);

				pos_c_RU_1 = new Vector3(0, -3, -6);
				pos_c_RU_2 = new Vector3(0, 0, -10);
			} else if (DirRotationEuler == new Vector3(90, -90, 0)) {
				//bg case 9
				pos_f_RU_1 = new Vector3(0, 5, 6);
				pos_f_RU_2 = new Vector3(0, 6, 4);

				//bg case 10
				pos_c_RU_1 = new Vector3(0, -10, 1.5f);
				pos_c_RU_2 = new Vector3(0, -6, 3);
			}
		} else if ( Direction == Vector3.up ) {
			//UP (left)
			if (DirRotationEuler == new Vector3(0, 0, 90)) {
				pos_f_RU_1 = new Vector3(0, -3, -5.5f);
				pos_f_RU_2 = new Vector3(0, -6, -3);

				pos_c_RU_1 = new Vector3(0, -6, 10f);
				pos_c_RU_2 = new Vector3(0, -4, 9);
			} else if (DirRotationEuler == new Vector3(0, -90, 90)) {
				pos_f_RU_1 = new Vector3(0, -3, 5);
				pos_f_RU_2 = new Vector3(0, -5, 3);

				pos_c_RU_1 = new Vector3(0, 0, -8);
				pos_c_RU_2 = new Vector3(0, -4, -11);
			}
		}

		Vector3 result;

		// Vector3.Lerp clamps its fraction to [0,1], so the result never leaves the segment
		// between the chosen endpoints.
		if ( Randomizer.value < 0.4f ) {
			result = Vector3.Lerp (pos_f_RU_1, pos_f_RU_2, Randomizer.value);
		} else {
			result = Vector3.Lerp (pos_c_RU_1, pos_c_RU_2, Randomizer.value);
		}

		return result;
	}

}
