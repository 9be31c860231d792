/*
 * Base scene object that turns Unity lifecycle messages into overridable hooks and offers a shared
 * API for position, size, looks and facing. Awake caches the transform, collider, skinned mesh
 * renderers and particle systems before calling _onAwake, so subclasses can rely on those caches
 * in their hooks. Size values come from the collider's world-space bounds. A smooth look-at is
 * driven by a HOTween sequence that tweens _targetLookAt and re-aims the transform on every
 * update.
 */
using UnityEngine;
using Holoville.HOTween;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.BattleLogic;

public class Entity : MonoBehaviour {

	protected Transform _transform;
	protected Collider _collider;
	protected Sequence _lookatSeq;
	protected SkinnedMeshRenderer[] _sm;
	protected ParticleSystem[] _particle;

	[HideInInspector]
	public Vector3 _targetLookAt;

	/// <summary>
	/// The Position setter keeps this in step with the real position.
	/// </summary>
	protected Vector3 _targetDest = Vector3.zero;

	void Awake () {
		_transform = transform;
		_collider = GetComponent<Collider>();
		_sm = GetComponentsInChildren<SkinnedMeshRenderer>();
		_particle = GetComponentsInChildren<ParticleSystem>();
		
		_onAwake();
	}
	
	void Start () {
		_onStart();
	}
	
	void OnEnable(){
		_onEnable();
	}
	
	void OnDisable(){
		_onDisable();
	}

	public Transform CacheTransform { get { return _transform; } }

	public Vector3 Position{
		get{ return _transform.position; }
		set{
			_transform.position = value;
			_targetDest = value;
		}
	}
	
	/// <summary>
	/// Bounds extents are half the world-space size, so a box 2 units wide gives 1. Without a
	/// collider the value is 0.
	/// </summary>
	public virtual float Radius{
		get{
			if(_collider == null){
				return 0;
			}else{
				return _collider.bounds.extents.x;
			}
		}
	}
	
	public float Height{
		get{
			if(_collider == null){
				return 0;
			}else{
				return _collider.bounds.extents.y;
			}
		}
	}
	
	public int ID { get; set; }
	
	#region VIRTUALS
	protected virtual void _onAwake(){}
	
	protected virtual void _onStart(){}
	
	protected virtual void _onEnable(){}
	
	protected virtual void _onDisable(){}

	public virtual void OnSelect(){ }

	public virtual void OnPreview(){ }
	
	/// <summary>
	/// The base version moves the entity at once and leaves speed and lookAt to overrides. It does
	/// not update _targetDest the way the Position setter does.
	/// </summary>
	public virtual void MoveTo(Vector3 pos, float speed, Transform lookAt = null){
		_transform.position = pos;
	}
	
	public virtual void PlayAnim(string anim){
		
	}
	
	public virtual void SetSkinMeshLayer(int layer){
		for (int i=0; i<_sm.Length; i++) {
			_sm[i].gameObject.layer = layer;
		}
		
		for (int i=0; i<_particle.Length; i++) {
			_particle[i].gameObject.layer = layer;
		}
	}
	
	public virtual void SetSkinMeshColor(Color color){
		for (int i=0; i<_sm.Length; i++) {
			for (int j=0; j<_sm[i].materials.Length; j++) {
				// Renderer.materials returns this renderer's own material instances, so the color
				// change affects only this entity.
				_sm[i].materials[j].color = color;
			}
		}
	}

	public virtual void SetSkinMeshScale(Vector3 scale){
		for (int i=0; i<_sm.Length; i++) {
			for (int j=0; j<_sm[i].materials.Length; j++) {
				_sm[i].gameObject.transform.localScale = scale;
			}
		}
	}
	
	public virtual void LookAt(Vector3 pos, float time = 0){
		// Any turn still running is killed first, so two tweens never drive _targetLookAt at the
		// same time.
		_stopLookAt();
		if(time <= 0){
			_transform.LookAt(pos);
		}else{
			// The tween starts one unit ahead of the current facing, so the turn begins from where
			// the entity already looks.
			_targetLookAt = Position + _transform.forward;

			_lookatSeq = new Sequence();
			_lookatSeq.autoKillOnComplete = true;
			
			_lookatSeq.Insert(0,
				HOTween.To(this, time, new TweenParms()
				           .Prop("_targetLookAt", pos)
				           .OnUpdate(_onLookAtUpdate)
				           .Ease(EaseType.EaseOutCirc)
				           )
				);
			
			_lookatSeq.Play();
		}
	}
	
	protected void _stopLookAt(){
		if(_lookatSeq != null){
			_lookatSeq.Kill();
			_lookatSeq = null;
		}
	}
	
	void _onLookAtUpdate () {
		_transform.LookAt(_targetLookAt);
	}
	
	public float SqrDistFromTarget(GameObject go){
		if(_collider == null){
			// An entity with no collider reports infinity and so counts as farthest.
			// Bounds.SqrDistance returns 0 when the point lies inside the bounds.
			return float.PositiveInfinity;
		}
		
		return _collider.bounds.SqrDistance(go.transform.position);
	}

	#endregion
}
