using UnityEngine;

public class UIActionGetInputLimit : UIAction {
	public UIInput input;
	public string key = "characterlimit";
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Outputs the input's character limit under the key. With no input, init still succeeds but no
	/// output is set.
	/// </summary>
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		if(input != null)
		{
			DATASET obj = new DATASET();
			obj.Add(key, input.characterLimit);
			OutputParameter = obj;
		}
		
		_doneInit = true;
		return true;
	}
}
