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
        
		// The flag matching the running platform decides whether child actions are initialised.
		bool condition = false;

		condition = Helper.IsAndroid ? Android : (Helper.IsIOS ? IOS : PC);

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
