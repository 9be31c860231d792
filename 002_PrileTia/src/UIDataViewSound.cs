/*
 * Plays a sound whose audio ID is read from Key, attached to this transform, subject to a random
 * Probability roll and a MaxCount cap on copies of that ID already playing; clearing fades it out.
 */
using UnityEngine;

public class UIDataViewSound : UIDataView
{
	public string Key = "id";
	public float Probability = 1f;
	public int MaxCount = 0;
	
	public bool StopSoundOnDestroy = true;
	
	private AudioObject _audioObj;
	
	override protected void _setEmpty()
	{
		// Only an active, enabled object is faded over 0.5 seconds and released; otherwise the
		// reference is kept.
		if(_audioObj != null && _audioObj.isActiveAndEnabled)
		{
			_audioObj.FadeOut(0.5f);
			_audioObj = null;
		}
	}
	
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		if(Probability <= 0f)
		{
			return false;
		}
		
		bool shouldPlay = false;
		
		if(Probability < 1f)
		{
			// Random.Range over ints excludes its upper bound, so the roll is 0 to 1000;
			// Probability 0.25 gives 250 and passes on 251 of 1001 rolls.
			if(Mathf.RoundToInt(Probability * 1000f) >= UnityEngine.Random.Range(0, 1001))
			{
				shouldPlay = true;
			}
		}
		else
		{
			shouldPlay = true;
		}
	
		if(shouldPlay)
		{
			string audioKey = string.Empty;
			
			if(dict.ContainsKey(Key) && dict[Key] != null)
			{
				audioKey = dict[Key].ToString();
			}

			if(MaxCount > 0 && MaxCount <= AudioController.GetPlayingAudioObjectsCount(audioKey, false))
			{
				return false;
			}

			_audioObj = UIActionSoundCommand.PlaySoundByAudioIDWithTrans(audioKey, _transform);
		}
		
		return false;
	}
	
	override protected void _onDestroy()
	{
		if(StopSoundOnDestroy)
		{
			_setEmpty();
		}
	}
}
