/*
 * Hero whose path movement reverses once when it reaches the end while fighting.
 */
using UnityEngine;

public class ClientEstelle2 : ClientHero {
	private bool _switchedDir;
	
	private void Update() {
		if (ClientBattleManager.Instance.IsPaused) return;
		
		if (CurrentPath == null || _state == PrileTia.Nornelia.Domain.Enum.HeroStatus.Dead) {
			return;
		}

		// The look-ahead is turned off only while fighting with zero effective speed, so a stopped
		// fighter keeps its facing.
		var interpolateTime =
			_state != PrileTia.Nornelia.Domain.Enum.HeroStatus.Fighting ||
			Mathf.Abs(_currentSpeed * _speedMultiplier) > Mathf.Epsilon
				? 0.1f
				: 0f;
		SetPosition(CurrentPosition + _currentSpeed * _speedMultiplier * Time.deltaTime, interpolateTime);

		// _switchedDir is never cleared here, so the speed flips only once for each instance.
		if (_state == PrileTia.Nornelia.Domain.Enum.HeroStatus.Fighting && CurrentPosition >= 0.99999f && !_switchedDir)
		{
			_switchedDir = true;
			_currentSpeed = -_currentSpeed;
		}
	}
}
