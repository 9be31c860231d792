/*
 * Shows pooled floating numbers or text at world positions, drawn as NGUI bitmap-font meshes on
 * the GUI camera. The static SetText calls take an instance from a shared pool, or clone the first
 * instance that woke up, and start the animation only when the point is on screen. StartAnimation
 * rebuilds the mesh only when the text changes, then replays a scale tween and a tween that raises
 * SpawnPoint. Each update of the position tween projects SpawnPoint through the main camera onto
 * the GUI camera. When the position tween finishes or the point leaves the view, OnEndFade returns
 * the instance to the pool and deactivates it.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

//This relies on NGUI!
public class FloatingText : MonoBehaviour
{
	[SerializeField] private UIFont Font;
	public Material Mat;

	public float TweenDuration = 1.2f;
	public float FloatHeight = 0.3f;
	public float ScaleAmount = 2;
	public float RandomOffsetFactor = 3.5f;
	public Color OutlineColor = Color.black;
	public bool ShowOutline = true;

	public AnimationCurve PositionTweenCurve; //WHY IS THIS NOT A TWEEN!!!!
	public AnimationCurve ScaleTweenCurve;
	public Color Color;
	public float Alpha;
	public Vector2 EffectDistance = Vector2.one;

	public Camera MainCam;
	public Camera GuiCam;

	[HideInInspector]
	public float CurFloatHeight;
	[HideInInspector]
	public Vector3 SpawnPoint;

	/// <summary>
	/// Idle instances. Pushed by OnEndFade, popped from the end by RetrieveObject, and removed in
	/// OnDestroy.
	/// </summary>
	private static readonly List<FloatingText> TextPool = new List<FloatingText>();

	/// <summary>
	/// Template set by the first instance to run Awake; that instance deactivates itself, and new
	/// instances are cloned from it.
	/// </summary>
	private static GameObject _firstInstance;
	private static Transform _firstInstanceParentTransform;
	private static Vector3 _origScale;

	private readonly BetterList<Vector3> _verts = new BetterList<Vector3>();
	private readonly BetterList<Vector2> _uvs = new BetterList<Vector2>();
	private readonly BetterList<Color> _cols = new BetterList<Color>();
    
    private Color _prevCol;
    private string _prevText;
    /// <summary>
    /// Last number shown. It lets a repeated number reuse _prevText instead of formatting the
    /// string again.
    /// </summary>
    private int _prevValue;

    private Tweener _positionTween;
    private TweenParms _posParms;

    private Transform _cachedTransform;

    private Tweener _scaleTween;
    private TweenParms _alphaParms;

    private Mesh _mesh;
    private Renderer _meshRenderer;

    /// <summary>
    /// Scale target of the current scale tween. A new tween is built only when the target changes.
    /// </summary>
    private Vector3 _prevTargetScale;

	/// <summary>
	/// Returns without showing anything if the pool hands back a destroyed entry. Off-screen points
	/// return the instance to the pool at once.
	/// </summary>
	public static void SetText (int value, Vector3 position, Color textColor, float scaleMultiplier = 1.0f)
	{
		var txt = RetrieveObject();
		if (txt == null)
		{
			return;
		}

		if (txt.IsInCameraView(position))
		{
			txt.StartAnimation(value, position, textColor, scaleMultiplier);
		}
		else
		{
			txt.OnEndFade();
		}
	}

    /// <summary>
    /// Null or empty messages are ignored before the pool is touched.
    /// </summary>
    public static void SetText(string textMsg, Vector3 position, Color textColor, float scaleMultiplier = 1.0f)
    {
        if (string.IsNullOrEmpty(textMsg))
            return;

        var txt = RetrieveObject();
        if (txt == null)
        {
            return;
        }

        if (txt.IsInCameraView(position))
        {
            txt.StartAnimation(textMsg, position, textColor, scaleMultiplier);
        }
        else
        {
            txt.OnEndFade();
        }
    }

    private static FloatingText RetrieveObject()
	{
		FloatingText txt;
		var numAvailable = TextPool.Count;
		if (numAvailable == 0)
		{
			// A cloned template is inactive, so activating it here is what runs its Awake, which
			// sets up the mesh and tweens.
			var instCont = (GameObject)Instantiate(_firstInstance);
            instCont.SetActive(true);

			txt = instCont.GetComponent<FloatingText>();
			var instContsTrans = txt.gameObject.transform;
			instContsTrans.parent = _firstInstanceParentTransform;
			// Reparents the clone under the template's parent and resets its scale, so each clone
			// matches the template.
			instContsTrans.localScale = _origScale;
		}
		else
		{
			txt = TextPool[numAvailable - 1];
			TextPool.RemoveAt(numAvailable - 1);

			// A pooled entry that Unity has already destroyed compares equal to null, and callers
			// treat that as nothing to show.
			if (txt == null)
			{
				return null;
			}

			// StartAnimation bases its scale target on this, so the target does not keep growing
			// across reuses.
			txt.transform.localScale = _origScale;
		}

		return txt;
	}

	public bool IsInCameraView(Vector3 point)
	{
		if (MainCam == null)
		{
			MainCam = SpectatorManager.SpectatorCam;
		}

		var cam = MainCam.WorldToViewportPoint(point);
		// Inside means viewport x and y strictly between 0 and 1 with positive depth. For example,
		// (0.5, 0.5, 10) is visible, while (0.5, 0.5, -3) is behind the camera.
		return (cam.x > 0.0f && cam.x < 1.0f && cam.y > 0.0f && cam.y < 1.0f && cam.z > 0.0f);
	}

	private void StartAnimation(int value, Vector3 position, Color textColor, float scaleMultiplier)
	{
		if (value != _prevValue)
		{
			// Zero and negative values print as they are, e.g. -12, and positive values get a plus
			// sign, e.g. 5 becomes +5.
			if (value <= 0)
			{
				StartAnimation(value.ToString(), position, textColor, scaleMultiplier);
			}
			else
			{
				StartAnimation("+" + value, position, textColor, scaleMultiplier);
			}

            // Stored after the string call, because that call resets _prevValue to int.MaxValue.
            _prevValue = value;
		}
		else
		{
			// The same number as last time reuses the cached string, which usually skips the mesh
			// rebuild as well.
			StartAnimation(_prevText, position, textColor, scaleMultiplier);
		}
	}

    /// <summary>
    /// Fills entries start to end-1 of each buffer with copies of the entries that begin at offset,
    /// moving each vertex by (x, y) and giving every copy the colour c. The colour is premultiplied
    /// when the font uses a premultiplied-alpha shader.
    /// </summary>
    private void ApplyShadowNoAdd(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, int start, int end, int offset, float x, float y, Color c)
    {
        Color32 col = Font.premultipliedAlphaShader ? NGUITools.ApplyPMA(c) : c;

        for (int i = start; i < end; ++i)
        {
            Vector3 v = verts.buffer[offset + i - start];
            v.x += x;
            v.y += y;
            verts.buffer[i] = v;
            cols.buffer[i] = col;
            uvs.buffer[i] = uvs.buffer[offset + i - start];
        }
    }

    
    private void StartAnimation(string textMsg, Vector3 position, Color textColor, float scaleMultiplier)
    {
        if (_cachedTransform == null)
        {
            _cachedTransform = gameObject.transform;
        }

        // Any string shown this way clears the number cache, so a later number call cannot wrongly
        // reuse this text.
        _prevValue = int.MaxValue;

        // The glyph mesh is rebuilt only when the text changes; a change of colour alone only
        // rewrites the vertex colours.
        if (textMsg != _prevText)
        {
            _prevText = textMsg;
            _prevCol = textColor;

            _verts.Clear();
            _cols.Clear();
            _uvs.Clear();

            /* USING NGUI *********/
            NGUIText.bitmapFont = Font;

            // The NGUIText settings are shared and static, so all of them are set here before
            // Print.
            NGUIText.fontSize = Font.defaultSize;
            NGUIText.rectWidth = 10000;
            NGUIText.rectHeight = 10000;
            NGUIText.regionWidth = NGUIText.rectWidth;
            NGUIText.regionHeight = NGUIText.rectHeight;

            NGUIText.tint = textColor;
            NGUIText.alignment = NGUIText.Alignment.Center;
            NGUIText.Update();

            NGUIText.Print(textMsg, _verts, _uvs, _cols);
            
            //NO AFFIXES NONSENSE

            for (var vi = 0; vi < _verts.size; ++vi)
            {
                var vert = _verts[vi];
                // Subtracting 5000, half the 10000-wide region, moves the centre-aligned glyphs
                // back around the local origin.
                vert.x -= 5000f;
                _verts[vi] = vert;
            }

            /**********************/
            int count = _verts.size;

            // Each glyph is a quad of 4 vertices drawn as 6 indices. For example, 3 glyphs give 12
            // vertices and (12 >> 1) * 3 = 18 indices.
            int trisToCreate = (count >> 1) * 3;

            var triangles = new int[trisToCreate];

            // (Re)build the quad list
            int t = 0;
            for (int i = 0; i < count; i += 4)
            {
                // Each quad is split into triangles (i, i+1, i+2) and (i+2, i+3, i).
                triangles[t++] = i;
                triangles[t++] = i + 1;
                triangles[t++] = i + 2;
                triangles[t++] = i + 2;
                triangles[t++] = i + 3;
                triangles[t++] = i;
            }

            // Clearing first prevents Unity from rejecting triangle indices that point past a
            // vertex array that has shrunk.
            _mesh.Clear();
            _mesh.vertices = _verts.ToArray();
            _mesh.uv = _uvs.ToArray();
            _mesh.colors = _cols.ToArray(); 
            _mesh.triangles = triangles;
        }
        else if (_prevCol != textColor)
        {
            Color = textColor;
            // _prevCol changes only when there are vertex colours to rewrite.
            if (_cols.size > 0 && _mesh != null)
            {
                for (int i = 0; i < _cols.size; i++)
                {
                    _cols[i] = textColor;
                }
                _prevCol = textColor;
                _mesh.colors = _cols.ToArray();
            }
        }

        //Scale text after it's been positioned
        // So it orients around the –°П—ä–ª–Њ–≥ scale properly
        var newScale = _cachedTransform.localScale * ScaleAmount * scaleMultiplier;
        // Example: with an original scale of (1,1,1), ScaleAmount 2 and a multiplier of 1.5, the
        // target is (3,3,1).
        newScale.z = 1; // THIS CAUSED SO MANY PROBLEMS!!!! AAAAAAHHHH!!!!

        if (_prevTargetScale != newScale)
        {
            if (_scaleTween != null)
            {
                _scaleTween.Kill();
            }

            // The tween starts from a small 0.1 scale, so the text grows into place.
            _cachedTransform.localScale = new Vector3(.1f, .1f, 1);

            _scaleTween = HOTween.To(transform, TweenDuration, 
                new TweenParms().Prop("localScale", newScale).
                Ease(ScaleTweenCurve).AutoKill(false).Pause());
            
            _prevTargetScale = newScale;
        }

        // Restart replays the current tween from its start. A fresh tween is built only when none
        // exists or its target is gone.
        if (_scaleTween != null && _scaleTween.target != null)
            _scaleTween.Restart();
        else
            _scaleTween = HOTween.To(transform, TweenDuration,
                new TweenParms().Prop("localScale", newScale).
                Ease(ScaleTweenCurve).AutoKill(false));

        // Jitters the start point by up to RandomOffsetFactor world units in any direction, so
        // numbers that fire together do not stack.
        SpawnPoint = position + (Random.insideUnitSphere * RandomOffsetFactor);

		// Places the text at once so it does not appear for a frame at its previous spot.
		UpdatePosition(SpawnPoint);
		if (_positionTween != null && _positionTween.target != null)
        {
			_positionTween.Restart();
        }
        else
        {
			// The plugin's relative flag raises SpawnPoint by FloatHeight above where it started,
			// and each tween update reprojects it.
			_positionTween = HOTween.To(this, TweenDuration, new TweenParms().
                Prop("SpawnPoint", new PlugVector3Y(FloatHeight, true)).
                Ease(PositionTweenCurve).AutoKill(false).
					OnUpdate(OnPositionTweenUpdate).
                OnComplete(OnEndFade));
        }

        gameObject.SetActive(true);
    }

	private void Awake()
	{
		if (GuiCam == null)
		{
			// Expects an object tagged UICamera in the scene when no GUI camera is assigned.
			var guiCam = GameObject.FindGameObjectWithTag("UICamera");
			GuiCam = guiCam.GetComponent<Camera>();
		}

		_cachedTransform = transform;
		if (_firstInstance == null)
		{
			_firstInstance = gameObject;
			_firstInstanceParentTransform = _firstInstance.transform.parent;
			_origScale = _firstInstance.transform.localScale;
		}


        _mesh = GetComponentInChildren<MeshFilter>().mesh;
        // Marked dynamic because the vertices are rewritten whenever the text changes.
        _mesh.MarkDynamic();
        _meshRenderer = GetComponentInChildren<MeshRenderer>().GetComponent<Renderer>();
        _meshRenderer.sharedMaterial = Mat;

        // A paused position tween built up front, so StartAnimation can restart it instead of
        // creating one.
        _posParms = new TweenParms().
                Prop("SpawnPoint", new PlugVector3Y(FloatHeight, true)).
                Ease(PositionTweenCurve).AutoKill(false).Pause().
                OnUpdate(OnPositionTweenUpdate).
                OnComplete(OnEndFade);
        _positionTween = HOTween.To(this, TweenDuration, _posParms);

        _scaleTween = null;

		// The template stays hidden and is only cloned; it is never shown as text.
		if (gameObject == _firstInstance)
		{
			gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		// Subscribed only while enabled, so pooled, inactive instances get no camera change
		// events.
		SpectatorManager.ChangeCamEvent += _onChangeGameCam;
	}

	private void OnDisable()
	{
		SpectatorManager.ChangeCamEvent -= _onChangeGameCam;
	}

	private void _onChangeGameCam(object parm)
	{
		MainCam = SpectatorManager.SpectatorCam;
	}

	private void OnEndFade()
	{
        // Adds the instance without checking whether it is already in the pool.
        TextPool.Add(this);

        if (gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		// Keeps destroyed instances from being handed out again.
		TextPool.Remove(this);

		if (_positionTween != null)
		{
			_positionTween.Kill();
		}

		if (_scaleTween != null)
		{
			_scaleTween.Kill();
		}
	}

	private void LateUpdate()
	{
		// Stops the animation as soon as its anchor leaves the main camera view, rewinding both
		// tweens before pooling.
		if (!IsInCameraView(SpawnPoint))
		{
			if (_positionTween != null)
			{
				_positionTween.Rewind();
			}

			if (_scaleTween != null)
			{
				_scaleTween.Rewind();
			}

			OnEndFade();
		}
	}

    //Why won't this just update on its own?
    public void UpdatePosition(Vector3 sourcePos)
    {
        // Maps the world point to the main camera's viewport, then to the GUI camera's world
        // space, and keeps this object's own depth.
        var pos = MainCam.WorldToViewportPoint(sourcePos);
        pos = GuiCam.ViewportToWorldPoint(pos);
        
        _cachedTransform.position = new Vector3(pos.x, pos.y, _cachedTransform.position.z);
    }

    public void OnPositionTweenUpdate()
    {
        UpdatePosition(SpawnPoint);
    }

    public void OnColorTweenUpdate()
    {
        // Writes the current Color into every vertex colour.
        Color32 col = Color;
        
        for(var i = 0; i < _cols.size; i++)
        {
            _cols[i] = col;
        }

        _mesh.colors = _cols.ToArray();
    }
}
