/*
 * When the server removes this trap, it fires the Animator trigger named by AnimName, then
 * destroys the object after Lenght seconds.
 */
using UnityEngine;
using System.Collections;

public class HadesTrap : ClientTrap {
	public Animator Animator;
	public string AnimName;
	public float Lenght;

	public override void ServerRemove()
	{
		Animator.SetTrigger(AnimName);
		StartCoroutine("RemoveObj");
	}

	IEnumerator RemoveObj() {
		yield return new WaitForSeconds(Lenght);
		Destroy(gameObject);
	}
}
