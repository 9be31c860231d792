/*
 * Draws a floating health bar above each hero, made from one sprite quad and reused through a
 * pool. The first HeroHud to wake up becomes the disabled template, and GetHud either takes a
 * pooled copy or clones that template under the same parent. Init binds a copy to a hero. From
 * then on, LateUpdate resizes and recolors the bar when the hero's health changes and projects the
 * hero's position into the GUI camera's space. ReturnHud, or LateUpdate once the hero is gone,
 * disables the copy and puts it back in the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroHud : MonoBehaviour {
	public UIAtlas Atlas;
	public string SpriteName;
	public Color HpColor;
	public Camera MainCam;
	public Camera GuiCam;
	
	/// <summary>
	/// These static fields are shared by every HUD: the template object, its parent and its
	/// original scale.
	/// </summary>
	private static GameObject _firstInstanceParent = null;
	private static GameObject _firstInstance = null;
	private static Transform _firstInstanceTransform = null;
	private static Transform _firstInstanceParentTransform = null;
	
	protected MeshRenderer _meshRenderer = null;
	protected Mesh _mesh = null;
	protected Vector3[] _verts = new Vector3[4];
	private Vector2[] _uvs = new Vector2[4];
	
	private ClientHero _holder = null;
	private Transform _refTransform;
	private UISpriteData _sprite;
	/// <summary>
	/// Last health value drawn; the bar is rebuilt only when the hero's health differs from it.
	/// </summary>
	private int _prevHealth;
	/// <summary>
	/// Starts at the hero's stat health and rises if the hero ever has more, so the bar's ratio
	/// never goes above 1.
	/// </summary>
	private int _maxHealth;
	protected static Vector3 _origScale;
	/// <summary>
	/// Scaled helper variables
	/// </summary>
	private Rect _inneruv;
	private int _statusAtkIndex;
	private static readonly List<HeroHud> HudPool = new List<HeroHud>();
	
	public float Width {
		get { return _meshRenderer.bounds.size.x; }
	}
	public float Height {
		get { return _meshRenderer.bounds.size.y; }
	}
	public Transform CachedTransform {
		get { return this._refTransform; }	
	}
	
	public static HeroHud GetHud(ClientHero holder) {
		// No HUD is made before a template exists, or for heroes with InitHealthBar off.
		if(holder == null || _firstInstanceParent == null || _firstInstance == null || holder.InitHealthBar == false) {
			return null;
		}

		//grab a hud from pool or make one
		HeroHud hudPoolInstance;
        int poolCount = HudPool.Count;
        if (poolCount == 0)
        {
            // Instantiate the Copy of firstInstance
            GameObject go = Object.Instantiate(_firstInstance) as GameObject;
            if (go == null)
            {
                return null;
            }
            //assigned parent
            go.transform.parent = _firstInstanceParentTransform;
            hudPoolInstance = go.GetComponent<HeroHud>();
            if (hudPoolInstance == null)
            {
                return null;
            }
        }
        else
        {
            // Takes the last pooled HUD, so removing it from the list costs nothing extra.
            hudPoolInstance = HudPool[poolCount - 1];
            HudPool.RemoveAt(poolCount - 1);
        }
        

		//initialize
		hudPoolInstance.Init(holder);
		
		return hudPoolInstance;
	}
	
	/// <summary>
	/// Passing by ref clears the caller's variable, so the caller no longer holds a HUD that is
	/// back in the pool.
	/// </summary>
	public static void ReturnHud(ref HeroHud hud) {
		if(hud == null) {
			return;
		}
		
		hud.Deactivate();
		HudPool.Add(hud);
		hud = null;
	}
	
	public void UpdatePosition(Vector3 position) {
		if(null == MainCam || null ==  GuiCam) {
			return;
		}
		
		// Converts the world point to a viewport point with the game camera, then to the GUI
		// camera's world space, keeping the HUD's own depth.
		position = MainCam.WorldToViewportPoint(position);
		position = GuiCam.ViewportToWorldPoint(position);
		
		_refTransform.position = new Vector3(position.x, position.y, _refTransform.position.z);
	}
	
	protected virtual void Awake() {
		this.SetUpInstance();
		
		_mesh = this.GetComponent<MeshFilter>().mesh;
		_meshRenderer = this.GetComponent<MeshRenderer>();
		_meshRenderer.material = this.Atlas.spriteMaterial;
		
		this._refTransform = this.transform;
		this._sprite = this.Atlas.GetSprite(this.SpriteName);
		
		// Builds a full bar at first; Init and UpdateHud resize it later.
		BuildMesh(1f);;
	}
	
	protected virtual void SetUpInstance() {
		//init the first HUD!
		if(_firstInstance == null) {
			// Only the first HUD to wake up is kept as the template and deactivated; later clones
			// skip this step.
			_firstInstance = this.gameObject;
			_firstInstanceTransform = _firstInstance.transform;
			_firstInstanceParent = _firstInstanceTransform.parent.gameObject;
			_firstInstanceParentTransform = _firstInstanceParent.transform;
			_origScale = _firstInstanceTransform.localScale;
			
			//disable the prefab!
			this.gameObject.SetActive(false);
		}
	}
	
	private void BuildMesh(float healthValue) {
		//get uv's and calc color
		Rect outerUV = new Rect(_sprite.x, _sprite.y, _sprite.width, _sprite.height);
		
		//calc and cache inner uv;s
		_inneruv = NGUIMath.ConvertToTexCoords(outerUV, Atlas.texture.width, Atlas.texture.height);
		
		//init initial vertice posisitons!
		float l = -0.5f;
		float t = 0.0f;
		// The quad runs from x = -0.5 to healthValue - 0.5 and from y = 0 down to -1, so a value
		// of 1 gives a unit-wide bar centered on the origin.
		float r = healthValue - 0.5f;
		float b = -1f;
		
		float left = this._inneruv.xMin;
		float bottom = this._inneruv.yMin;
		float right = this._inneruv.xMax;
		float top = this._inneruv.yMax;
		
		_verts[0] = new Vector3(r, t);
		_verts[1] = new Vector3(r, b);
		_verts[2] = new Vector3(l, b);
		_verts[3] = new Vector3(l, t);
		
		_uvs[0] = new Vector2(right, top);
		_uvs[1] = new Vector2(right, bottom);
		_uvs[2] = new Vector2(left, bottom);
		_uvs[3] = new Vector2(left, top);
		
		int verticeCount = _verts.Length;
		// Four vertices give (4 >> 1) * 3 = 6 indices, that is two triangles, (0,1,2) and (2,3,0).
		int indicesCount = (verticeCount >> 1) * 3;
		
		//build triangles based on exising vertices
		int[] indices = new int[indicesCount];
		int counter = 0;
		for (int i = 0; i < verticeCount; i += 4) {
			indices[counter++] = i;
			indices[counter++] = i + 1;
			indices[counter++] = i + 2;
			indices[counter++] = i + 2;
			indices[counter++] = i + 3;
			indices[counter++] = i;
		}
		
		//final Color
		Color32[] c = new Color32[4] { this.HpColor, this.HpColor, this.HpColor, this.HpColor };

		//assign vertices to meshes
		this._mesh.Clear();
		this._mesh.vertices = _verts;
		this._mesh.uv = _uvs;
		this._mesh.colors32 = c;
		this._mesh.triangles = indices;
	}
	
	private void Start() {
		if(null == this.MainCam) {
			// The spectator camera is the default game camera, and _onChangeGameCam keeps it
			// current when that camera changes.
			this.MainCam = SpectatorManager.SpectatorCam;
		}
		
		if(null == this.GuiCam) {
            var goGuiCam = GameObject.FindGameObjectWithTag("UICamera");
			this.GuiCam = goGuiCam.GetComponent<Camera>();
		}
    }
	
	private void OnEnable() {
		SpectatorManager.ChangeCamEvent += this._onChangeGameCam;
    }
    
    private void OnDisable() {
		SpectatorManager.ChangeCamEvent -= this._onChangeGameCam;
	}

    private void _onChangeGameCam(object parm) {
		this.MainCam = SpectatorManager.SpectatorCam;
	}
	
	private void UpdateHud(float value) {
		// Only the right-hand vertices 0 and 1 move, so the bar shrinks from the right. The UVs
		// stay the same, so the sprite is squeezed rather than cropped.
		Vector3 v = _verts[0];
		v.x = value - 0.5f;
		_verts[0] = v;
		
		v = _verts[1];
		v.x = value - 0.5f;
		_verts[1] = v;
		
		_mesh.vertices = _verts;
		
		Color c = HpColor;
		// Health 30 of 200 gives 0.15, which is red; 0.5 is yellow; values above 0.75 keep
		// HpColor.
		if(value <= 0.2f) {
			//red
			c = Color.red;
		} else if (value <= 0.75f) {
			c = Color.yellow;
		}
		
		Color32[] cs = new Color32[4] {
			c,
			c,
			c,
			c
		};
		
		_mesh.colors32 = cs;
	}

	private void LateUpdate() {
		if(_holder == null || _holder.CachedTransform == null) {
			// Once the hero is gone, the HUD returns itself to the pool. Deactivating it stops
			// LateUpdate, so it is added only once.
			Deactivate();
			HudPool.Add(this);
			return;
		} else {
			bool isHealthUpdated = false;
			//get hp foreground update
			if(_prevHealth != _holder.Health) {
				_prevHealth = _holder.Health;
				isHealthUpdated = true;
				
				if( _maxHealth < _holder.Health) {
					_maxHealth = _holder.Health;
				}
			} 
				
			if(isHealthUpdated) {
				// The float cast avoids integer division, which would floor every ratio below 1 to
				// 0.
				UpdateHud(_prevHealth/(float)_maxHealth);
			}
			
			//update position
			Vector3 pos = new Vector3(_holder.CachedTransform.position.x, _holder.CachedTransform.position.y + _holder.HeroHeight, _holder.CachedTransform.position.z);
			this.UpdatePosition(pos);
		}
	}
		
	private void Init(ClientHero holder) {
		this._holder = holder;
		
		_maxHealth = holder.Stats.Health;
		
		//background
		this.gameObject.SetActive(true);
		// Activation comes before UpdateHud because a fresh clone's Awake, which fetches the mesh,
		// runs only when the object is enabled.
		this.enabled = true;
		this.transform.localScale = _origScale;
		
		//health bar init
		_prevHealth = _maxHealth;
		UpdateHud(1f);
	}
	
	protected void Deactivate() {
		this.gameObject.SetActive(false);
		this.enabled = false;
	}
	
	void OnDestroy() {
		// Destroying any one HUD empties the whole shared pool.
		if(HudPool.Count > 0){
			HudPool.Clear();
		}
	}
}
