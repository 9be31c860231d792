/*
 * Destroys this GameObject LifeTime seconds after SelfDestruct is called.
 */
using UnityEngine;

public class UIActionDestroy : UIAction 
{
	public float LifeTime;
	
	public void SelfDestruct()
	{
		Destroy(gameObject, LifeTime);
	}
}
