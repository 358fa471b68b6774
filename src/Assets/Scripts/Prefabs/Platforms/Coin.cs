using UnityEngine;

// a crystal on the track: collected when the player runs through it
public class Coin : PlatformBase
{
	// this crystal's bit in the level (2^n, set by the Spawner), summed by GameController.AddCoin
	[System.NonSerialized]
	public uint levelPos;

	bool collected;

	public override void ResetToInitialState()
	{
		base.ResetToInitialState();
		levelPos = 0;
	}

	public override void Init()
	{
		base.Init();
		if (collected)
		{
			collected = false;
			_collider.enabled = true;
			if (Visual)
				Visual.gameObject.SetActive(true);
		}
	}

	void OnTriggerEnter(Collider coll)
	{
		if (collected || coll.tag != Tags.PLAYER)
			return;

		Player ply = coll.GetComponent<Player>();
		if (ply && ply.IsDead)
			return;

		collected = true;
		_collider.enabled = false;
		if (Visual)
			Visual.gameObject.SetActive(false);

		GameController.Instance.AddCoin(levelPos);
	}
}
