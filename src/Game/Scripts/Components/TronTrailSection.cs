using UnityEngine;

/// <summary>
/// One sample of a trail: position, up direction and record time.
/// </summary>
public class TronTrailSection
{
	public Vector3 point;	//	location
	public Vector3 upDir;	//	which way is up?
	public float time;	//	record time in case we need to crop according to time		
}
