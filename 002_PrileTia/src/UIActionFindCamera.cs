/*
 * Keeps only the found objects that have a Camera, and publishes those Camera components under
 * "result" in place of the GameObjects.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionFindCamera : UIActionFindGameObject 
{
	protected override void _handleFoundObj (List<GameObject> obj)
	{
		List<Camera> cam = new List<Camera>();
		
		for(int i = 0; i < obj.Count; i++)
		{
			if(obj[i].GetComponent<Camera>() != null)
			{
				cam.Add(obj[i].GetComponent<Camera>());
			}
		}
		
		DATASET ret = new DATASET();
		ret.Add("result", cam);
		OutputParameter = ret;
	}
}
