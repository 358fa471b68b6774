/*
 * Picks a random local offset for a background object in the space theme, using the same direction
 * and rotation table scheme as the plane theme but with larger, deeper offsets. A special flag
 * forces the ceiling segment for some cases, so the floor segment can never be chosen there. Pairs
 * that match no branch leave every endpoint at zero, so the method returns Vector3.zero.
 */
using UnityEngine;


public class ThemeSpace : Theme
{

	public ThemeSpace () : base ()
	{
	}

	override public Vector3 GetBgObjectPosOffset( Vector3 Direction, Vector3 DirRotationEuler ) {
		Vector3 V0 = Vector3.zero;

		//floor - ceil
		Vector3 pos_f_RU_1 = V0, pos_f_RU_2 = V0, pos_c_RU_1 = V0, pos_c_RU_2 = V0;

		// This flag blocks the floor segment. It is set for back with (-90,90,0), and for every up
		// direction whatever the rotation is.
		bool special = false;

		if ( Direction == Vector3.right ) {
			if (DirRotationEuler == Vector3.zero) {
				//RIGHT (horizontal)
				//bg case 1
				pos_f_RU_1 = new Vector3(0, -13, -2.5f);
				pos_f_RU_2 = new Vector3(0, -14, -5);

				pos_c_RU_1 = new Vector3(0, -13, 8f);
				pos_c_RU_2 = new Vector3(0, -24, 15f);
			} else if (DirRotationEuler == new Vector3(-90, 0, 0)) {
				//bg case 7	
				pos_f_RU_1 = new Vector3(0, 4f, -17.2f);
				pos_f_RU_2 = new Vector3(0, 2.5f, -20);

				//bg case 8	
				pos_c_RU_1 = new Vector3(0, -5.5f, -15);
				pos_c_RU_2 = new Vector3(0, -8.5f, -11.5f);
			}
		} else if ( Direction == Vector3.back ) {
			//BACK (front)
			if (DirRotationEuler == new Vector3(0, 90, 0)) {
				//bg case 3	
				pos_f_RU_1 = new Vector3(0, -17.5f, -3.5f);			
				pos_f_RU_2 = new Vector3(0, -14, -7);
			
				//bg case 4	
				pos_c_RU_1 = new Vector3(0, -14, 8);
				pos_c_RU_2 = new Vector3(0, -18, 4.5f);
			} else if (DirRotationEuler == new Vector3(-90, 90, 0)) {
				special = true;
				//bg case 11	
				pos_f_RU_1 = new Vector3(0, 4f, -15.5f);
				pos_f_RU_2 = new Vector3(0, 4.5f, -14.5f);

				//bg case 12	
				pos_c_RU_1 = new Vector3(0, -4.5f, -15);
				pos_c_RU_2 = new Vector3(0, -6, -12);
			}
		} else if ( Direction == Vector3.forward ) {
			//FORWARD (back)
			if (DirRotationEuler == new Vector3(0, -90, 0)) {
				//bg case 5
				pos_f_RU_1 = new Vector3(0, -13.5f, 1);
				pos_f_RU_2 = new Vector3(0, -11, 5);

				pos_c_RU_1 = new Vector3(0, -9, -7f);
				pos_c_RU_2 = new Vector3(0, -12, -19f);
			} else if (DirRotationEuler == new Vector3(90, -90, 0)) {
				//bg case 9	
				pos_f_RU_1 = new Vector3(0, 6.5f, 12f);
				pos_f_RU_2 = new Vector3(0, 2, 17);

				//bg case 10		
				pos_c_RU_1 = new Vector3(0, -3, 14f);
				pos_c_RU_2 = new Vector3(0, -8, 10);
			}

		} else if ( Direction == Vector3.up ) {
			// The flag is set before the rotation check. An up direction with an unknown rotation
			// is therefore still special, but all its endpoints stay zero.
			special = true;

			//UP (left)
			if (DirRotationEuler == new Vector3(0, 0, 90)) {
				//bg case 6	
				pos_f_RU_1 = new Vector3(0, -8, .5f);
				pos_f_RU_2 = new Vector3(0, -11, 3.5f);

				pos_c_RU_1 = new Vector3(0, -11, 20f);
				pos_c_RU_2 = new Vector3(0, -7, 16);
			} else if (DirRotationEuler == new Vector3(0, -90, 90)) {
				pos_f_RU_1 = new Vector3(0, -5, 1.5f);
				pos_f_RU_2 = new Vector3(0, -6, 0);

				pos_c_RU_1 = new Vector3(0, -6, -9f);
				pos_c_RU_2 = new Vector3(0, 0, -5.5f);
			}
		} 

		Vector3 result;

		// When special is true, the && short-circuits, so Randomizer.value is read only once, as
		// the Lerp fraction. For example, up with (0,0,90) takes the ceiling pair
		// (0,-11,20)→(0,-7,16), and a fraction of 0.25 gives (0,-10,19).
		if ( !special && Randomizer.value < 0.4f ) {
			result = Vector3.Lerp (pos_f_RU_1, pos_f_RU_2, Randomizer.value);
		} else {
			result = Vector3.Lerp (pos_c_RU_1, pos_c_RU_2, Randomizer.value);
		}

		return result;
	}
}
