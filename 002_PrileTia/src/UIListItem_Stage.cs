using UnityEngine;

/// <summary>
/// Stage map entry; a stage unlocks once the one before it is completed.
/// </summary>
public class UIListItem_Stage : UIListItem
{
	public string CompletedKey = "completed";
	public string UnlockedKey = "unlocked";
	public int ExplicitPrevStageID = 0;
	
	public Transform Connector;

	private bool _positionShifted = false;

	protected override bool _onInit (object parm)
	{
		base._onInit (parm);

		// Shifts the entry up by 100 units once, on the first init.
		if(!_positionShifted)
		{
			transform.position += new Vector3(0,100,0);
			_positionShifted = true;
		}
		return true;
	}
	
	protected override bool _checkCollected (int id)
	{
		return PlayerManager.CompletedStage(id);
	}
	
	protected override bool _checkUnlock (int id)
	{
		int prevID = 0;

		//Special case when the first level of the second row is unlocked by the first stage of the first row, not the last stage of the first row
		if(ExplicitPrevStageID > 0) prevID = ExplicitPrevStageID; 
		else prevID = GameManager.GetStageIDWithOffset(id,-1,PlayerManager.Faction);

		// A previous id of zero or less means the first stage, which is always unlocked.
		if(prevID<=0) return true; //first stage

		return PlayerManager.CompletedStage(prevID);
	}

	protected override void _handleCollectedUnlockStatus ()
	{
		if(_canSelect) UIEventDelegate.Execute(OnCollectedUnlockDelegateList);

		if(_collected) UIEventDelegate.Execute(OnCollectedDelegateList);

		if(_unlocked) UIEventDelegate.Execute(OnUnlockDelegateList);

		if(_unlocked && !_collected) UIEventDelegate.Execute(OnUnlockOnlyDelegateList);
	}

	protected override void _onClickFail ()
	{
		if(data != null)
		{
			data[CompletedKey] = _collected;
			data[UnlockedKey] = _unlocked;
			OutputParameter = data;
		}
	}
}
