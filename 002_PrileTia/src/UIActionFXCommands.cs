/*
 * Starts and stops the effect components under this object as one unit: sprite animations,
 * particle systems, trails, Animators, legacy Animations and the skinned meshes under the
 * Animators. Awake caches these components with their original trail times and animator speeds,
 * then calls Stop so the effect starts hidden. While enabled, the object listens to
 * GameManager.TimeScaleChangeEvent and scales particle playback, trail time and animator speed
 * against those cached values.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionFXCommands : UIAction 
{
	public string 				AnimName;
	
	protected int 				_animNameHash;
	
	protected FX_PlaneSpriteAnim[] 		_spriteAnim		= new FX_PlaneSpriteAnim[0];
	protected ParticleSystem[] 			_particles		= new ParticleSystem[0];
	protected TrailRenderer[]			_trails			= new TrailRenderer[0];
	protected Animator[]				_animators		= new Animator[0];
	protected Animation[]				_animation		= new Animation[0];
	protected float[]					_trailTime		= new float[0];
	protected float[]					_animatorSpeed	= new float[0];
	protected List<SkinnedMeshRenderer>	_sm				= new List<SkinnedMeshRenderer>();

	protected override void _onAwake()
	{
		if(!string.IsNullOrEmpty(AnimName))
			_animNameHash = Animator.StringToHash(AnimName);
		
		_spriteAnim = GetComponentsInChildren<FX_PlaneSpriteAnim>();
		_particles = GetComponentsInChildren<ParticleSystem>();
		_trails = GetComponentsInChildren<TrailRenderer>();
		_animators = GetComponentsInChildren<Animator>();
		_animation = GetComponentsInChildren<Animation>();
		
		// Original speeds are cached so scaling does not compound; speed 2 under time scale 0.5
		// becomes 1, and a later scale of 1 restores 2.
		_animatorSpeed = new float[_animators.Length];
		for(int i = 0; i < _animators.Length; i++)
		{
			_animatorSpeed[i] = _animators[i].speed;	
			_sm.AddRange(_animators[i].GetComponentsInChildren<SkinnedMeshRenderer>());
		}
		
		// Trail times are cached because Stop sets them to zero to hide the trail, and Play
		// restores them.
		_trailTime = new float[_trails.Length];
		for(int i = 0; i < _trails.Length; i++)
		{
			_trailTime[i] = _trails[i].time;	
		}
		Stop();
	}
	
	protected override void	_onEnable ()
	{
		GameManager.TimeScaleChangeEvent += _onTimeScaleChange;	
	}
	protected override void _onDisable ()
	{
		GameManager.TimeScaleChangeEvent -= _onTimeScaleChange;	
	}
	
	public void Play()
	{
		for(int i = 0; i < _sm.Count; i++)
			_sm[i].enabled = true;
		
		for(int i = 0; i < _animators.Length; i++)
			_animators[i].enabled = true;
		
		for(int i = 0; i < _particles.Length; i++)
		{
			_particles[i].enableEmission = true;
			// Stopping first makes Play restart particles from the beginning even while they are
			// still running.
			_particles[i].Stop();
			_particles[i].Play();
		}
		
		for(int i = 0; i < _trails.Length; i++)
			_trails[i].time = _trailTime[i];
		
		for(int i = 0; i < _spriteAnim.Length; i++)
			_spriteAnim[i].Play();
		
		for(int i = 0; i < _animation.Length; i++)
			_animation[i].Play();
	}
	
	public void Stop()
	{
		for(int i = 0; i < _spriteAnim.Length; i++)
			_spriteAnim[i].Stop();
		
		for(int i = 0; i < _trails.Length; i++)
			_trails[i].time = 0;
		
		for(int i = 0; i < _particles.Length; i++)
		{
			_particles[i].enableEmission = false;
			if(_particles[i].isPlaying) _particles[i].Stop();
			// Clear(true) also removes live particles in child systems, so nothing lingers after
			// Stop.
			_particles[i].Clear(true);
		}
		
		for(int i = 0; i < _animators.Length; i++)
		{
			_animators[i].enabled = false;
		}
		for(int i = 0; i < _animation.Length; i++)
		{
			_animation[i].Stop();
		}
		for(int i = 0; i < _sm.Count; i++)
		{
			_sm[i].enabled = false;
		}
	}
	
	/// <summary>
	/// Each call overwrites the values from the cached originals, so changes of time scale never
	/// build on each other.
	/// </summary>
	public void _onTimeScaleChange(float timescale)
	{
		for(int i = 0; i < _particles.Length; i++)
		{
			_particles[i].playbackSpeed = timescale;
		}
		for(int i = 0; i < _trails.Length; i++)
		{
			_trails[i].time = _trailTime[i] * timescale;
		}
		for(int i = 0; i < _animators.Length; i++)
		{
			_animators[i].speed = _animatorSpeed[i] * timescale;
		}
	}
}
