/*
 * Platform whose visual slides into place along local z: Init puts it StartOffset behind its rest
 * position, StartRising starts the motion, and Update advances it at Speed units per second until
 * z reaches zero.
 */
using UnityEngine;

public class PlatformArrow : PlatformBase {

			public float StartOffset = 10f,
			Speed = 1f;

			bool isMoving = false;

			public void Inverse ()
			{
						Vector3 scale = transform.localScale;
						scale.z = -scale.z;
						transform.localScale = scale;
			}

			public override void Init ()
			{
						base.Init ();
						Vector3 pos = Visual.transform.localPosition;
						pos.z = -StartOffset;
						Visual.transform.localPosition = pos;
						isMoving = false;
			}

			public override void StartRising (int riseOffset = 0)
			{
						base.StartRising (riseOffset);
						isMoving = true;
			}

			void Update ()
			{
						if (isMoving) {
									Visual.transform.localPosition += Vector3.forward * Speed * Time.deltaTime;

									// Snapping to zero removes overshoot from the last step, e.g.
									// z of -0.02 plus a 0.05 step would end at 0.03.
									if (Visual.transform.localPosition.z >= 0f) {
												isMoving = false;
												Vector3 pos = Visual.transform.localPosition;
												pos.z = 0f;
												Visual.transform.localPosition = pos;
									}
						}
			}
}
