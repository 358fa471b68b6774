/*
 * Speed-changing platform: Init turns its visual 180 degrees when Acceleration is negative and
 * picks day or night materials from the player's NightMode, and any Player-tagged collider
 * entering its trigger gets Accelerate(Acceleration).
 */
using UnityEngine;

public class PlatformAccelerator : PlatformBase {

			[Space (20)]
			public float Acceleration = 3f;

			public Material mat1_day, 
			mat1_night,
			mat2_day,
			mat2_night;
			public Renderer rnd1,
			rnd2;
			#region IPooledObject implementation

			public override void ResetToInitialState ()
			{
						base.ResetToInitialState ();
						if (Visual) {
									// Undoes the 180-degree turn from Init, so a reused instance
									// starts unturned.
									Visual.transform.rotation = Quaternion.identity;
						}
			}

			#endregion

			public override void Init ()
			{
						base.Init ();
						if (Acceleration < 0f)
									Visual.transform.Rotate (0, 180, 0);
			
						rnd1.material = GameController.Instance.player.NightMode ? mat1_night : mat1_day;
						rnd2.material = GameController.Instance.player.NightMode ? mat2_night : mat2_day;
			}

			void OnTriggerEnter (Collider coll)
			{
						if (coll.tag == "Player") {
									coll.GetComponent<Player> ().Accelerate (Acceleration);
						}
			}
}
