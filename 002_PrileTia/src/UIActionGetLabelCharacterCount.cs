using UnityEngine;

public class UIActionGetLabelCharacterCount : UIAction {
	public UILabel Label;
	public string key = "charactercount";
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Outputs the label's current text length under the key. With no label, init succeeds and no
	/// output is set.
	/// </summary>
	protected override bool _onInit (object parm)
	{
		if(!base._onInit(parm))
			return false;
		
		if(Label != null)
		{
			DATASET obj = new DATASET();
			obj.Add(key, Label.text.Length);
			OutputParameter = obj;
		}
		
		_doneInit = true;
		return true;
	}
}
