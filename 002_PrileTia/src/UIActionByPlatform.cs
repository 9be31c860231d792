using System.Collections.Generic;

public class UIActionByPlatform : UIAction
{
	public bool PC = true;
	public bool Android = false;
	public bool IOS = false;

	public List<UIAction> Actions = new List<UIAction>();

	protected override bool _onInit(object parm)
	{
		if (!base._onInit(parm))
		{
			return false;
		}
        
		// Only the Android field is read; PC and IOS are not checked here.
		bool condition = false;

		condition = Android;

		if (condition)
		{
			for (int i = 0; i < Actions.Count; ++i)
			{
				Actions[i].Init(parm);
			}
		}

		_doneInit = true;

		return true;
	}
}
