using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
///     A floating text effect like Mapple Story or Grand Chase.
/// </summary>
public class UIFloatingText : MonoBehaviour
{
    #region Public Properties ?

    /// <summary>
    ///     Time in second for the tween to finish
    /// </summary>
    public float TweenDuration = 1.2f;

    /// <summary>
    ///     Height float above the initial position
    /// </summary>
    public float FloatHeight = 0.3f;

    /// <summary>
    ///     Scale up to what value?
    /// </summary>
    public float ScaleAmount = 2;

    /// <summary>
    ///     Special tween curve, scale up first and scale down after
    /// </summary>
    public AnimationCurve PositionTweenCurve;

    /// <summary>
    ///     Special tween curve, fade out and go down after half duration
    /// </summary>
    public AnimationCurve ScaleTweenCurve;

    /// <summary>
    ///     Initial color
    /// </summary>
    public Color InitialColor;

    /// <summary>
    ///     End color
    /// </summary>
    public Color EndColor;

    /// <summary>
    ///     Font color of the outline (if enabled)
    /// </summary>
    public Color OutlineColor = Color.black;

    /// <summary>
    ///     Show or hide the font outline
    /// </summary>
    public bool ShowOutline = true;

    /// <summary>
    ///     How much effect difference between the outline and main font
    /// </summary>
    public Vector2 EffectDistance = Vector2.one;

    #endregion

    #region Private ?

    [SerializeField]
    private UIFont Font; // The bitmap font from NGUI

    public Material Mat; // Material to use.  Must use custom shader

    private List<UIFloatingText> _textPool = new List<UIFloatingText>(); // List of mesh objects

    private GameObject _firstInstance;

    // Geometry buffers
    private readonly BetterList<Vector3> _verts = new BetterList<Vector3>();

    private readonly BetterList<Vector2> _uvs = new BetterList<Vector2>();
    private readonly BetterList<Color> _cols = new BetterList<Color>();

    private Transform _firstInstanceParentTransform; // Transform reference to parent-of-first-instance

    private Color _color;

    private string _prevText = null;
    private int _prevValue = int.MaxValue;

    private Transform _cachedTransform;

    // Mesh reference
    private Mesh _mesh;

    // Mesh Renderer reference
    private Renderer _meshRenderer;

    #endregion

    #region Member Methods ?

    /// <summary>
    ///     Generate the text using given parameter
    /// </summary>
    /// <param name="value">The actual value</param>
    /// <param name="position">Which 3d position it should be?</param>
    public void SetText(int value, Vector3 position)
    {
        UIFloatingText obj = RetrieveObject();

        if (obj == null)
        {
            return;
        }

        obj.StartAnimation(value, position);
    }

    /// <summary>
    ///     Generate the text using given parameter
    /// </summary>
    /// <param name="textMsg">Text to show</param>
    /// <param name="position">Which 3d position it should be?</param>
    public void SetText(string textMsg, Vector3 position)
    {
        if (string.IsNullOrEmpty(textMsg))
        {
            return;
        }

        UIFloatingText obj = RetrieveObject();

        if (obj == null)
        {
            return;
        }

        obj.StartAnimation(textMsg, position);
    }

    /// <summary>
    ///     Retrieve the UIFloatingText object from the list, create one if not available.
    /// </summary>
    /// <returns>A UIFloatingText object (new or old)</returns>
    private UIFloatingText RetrieveObject()
    {
        UIFloatingText obj;

        int size = _textPool.Count;

        if (size == 0)
        {
            // When the pool is empty, a clone is made from the hidden template. The clone gets its
            // own Awake, so Awake must not treat it as the template.
            GameObject go = (GameObject) Instantiate(_firstInstance);

            go.SetActive(true);
            obj = go.GetComponent<UIFloatingText>();
            // Every clone shares the template's list, so the pool is shared by all copies.
            obj._textPool = _textPool;

            Transform t = obj.gameObject.transform;
            t.parent = _firstInstanceParentTransform;
        }
        else
        {
            obj = _textPool[size - 1];
            _textPool.RemoveAt(size - 1);

            // A pooled entry that Unity has destroyed compares equal to null; the call then shows
            // nothing instead of creating a replacement.
            if (obj == null)
            {
                return null;
            }
        }

        return obj;
    }

    /// <summary>
    ///     Setup and start the tween animation
    /// </summary>
    /// <param name="value">The actual value</param>
    /// <param name="position">Initial position</param>
    private void StartAnimation(int value, Vector3 position)
    {
        // If the same number is shown again, the cached string is reused and no allocation is
        // needed; the string overload then sees the same text and skips the rebuild.
        if (value != _prevValue)
        {
            _prevValue = value;
            StartAnimation(value.ToString(), position);
        }
        else
        {
            StartAnimation(_prevText, position);
        }
    }

    /// <summary>
    ///     Setup and start the tween animation
    /// </summary>
    /// <param name="textMsg">Text to show</param>
    /// <param name="position">Initial position</param>
    private void StartAnimation(string textMsg, Vector3 position)
    {
        if (_cachedTransform == null)
        {
            _cachedTransform = transform;
        }

        // Cleared whenever text is shown directly, so a later int call cannot reuse a _prevText
        // that came from a string message.
        _prevValue = int.MaxValue;

        // Rebuilding the mesh is the expensive step, so it is skipped when this pooled object last
        // showed the same text.
        if (textMsg != _prevText)
        {
            BuildMesh(textMsg);
        }

        //
        // Start animation using DOTween
        //
        SetColor(InitialColor);

        _cachedTransform.position = position;
        _cachedTransform.localScale = Vector3.one;

        // SetRelative makes the rise relative to the position set above, not an absolute local Y.
        _cachedTransform.DOLocalMoveY(FloatHeight, TweenDuration).SetEase(PositionTweenCurve).SetRelative();
        // The scale tween alone returns the object to the pool, so it must keep the same duration
        // as the other tweens.
        _cachedTransform.DOScale(ScaleAmount, TweenDuration).SetEase(ScaleTweenCurve).OnComplete(OnEndTween);

        DOTween.To(() => _color, SetColor, EndColor, TweenDuration);

        this.gameObject.SetActive(true);
    }

    /// <summary>
    ///     Build the text mesh using NGUI's helper class
    /// </summary>
    /// <param name="textMsg">Text to show</param>
    private void BuildMesh(string textMsg)
    {
        _prevText = textMsg;

        _verts.Clear();
        _cols.Clear();
        _uvs.Clear();

        NGUIText.bitmapFont = Font;
        NGUIText.fontSize = Font.defaultSize;
        // The rect is made large so that normal messages fit on one line and are not wrapped.
        NGUIText.rectWidth = 1000;
        NGUIText.rectHeight = 1000;
        NGUIText.regionWidth = NGUIText.rectWidth;
        NGUIText.regionHeight = NGUIText.rectHeight;
        NGUIText.tint = InitialColor;
        NGUIText.alignment = NGUIText.Alignment.Center;
        NGUIText.Update();

        NGUIText.Print(textMsg, _verts, _uvs, _cols);

        //
        // Add outlines using the same technique as NGUI
        //
        if (ShowOutline)
        {
            // One font pixel in mesh units; EffectDistance scales it, so a distance of 1 moves
            // each copy by one pixel.
            float pixelSize = 1f;

            float pixelX = pixelSize*EffectDistance.x;
            float pixelY = pixelSize*EffectDistance.y;

            int v1Count = _verts.size;
            // With the outline on the buffers hold five copies of the glyph quads: four shadow
            // copies first, then the original text. For example, 8 source vertices give 40, with
            // the text starting at index 32.
            int v2Count = v1Count*5;

            Vector3[] os1Verts = new Vector3[v2Count];
            Color[] os1Cols = new Color[v2Count];
            Vector2[] os1Uvs = new Vector2[v2Count];

            // The text is copied to the last block so it is drawn after the four outline copies
            // and sits on top of them.
            int offset = v1Count*4;

            for (int i = 0; i < v1Count; i++)
            {
                os1Verts[offset + i] = _verts[i];
                os1Uvs[offset + i] = _uvs[i];
                os1Cols[offset + i] = _cols[i];
            }

            // The lists get new, larger arrays while the text copy sits at the end;
            // ApplyShadowNoAdd then fills blocks 0 to 3 from that copy, so this order must stay.
            _verts.buffer = os1Verts;
            _verts.size = v2Count;

            _uvs.buffer = os1Uvs;
            _uvs.size = v2Count;

            _cols.buffer = os1Cols;
            _cols.size = v2Count;

            int start = 0;
            int end = start + v1Count;
            ApplyShadowNoAdd(_verts, _uvs, _cols, start, end, offset, pixelX, -pixelY, OutlineColor);

            start += v1Count;
            end += v1Count;
            ApplyShadowNoAdd(_verts, _uvs, _cols, start, end, offset, -pixelX, pixelY, OutlineColor);

            start += v1Count;
            end += v1Count;
            ApplyShadowNoAdd(_verts, _uvs, _cols, start, end, offset, pixelX, pixelY, OutlineColor);

            start += v1Count;
            end += v1Count;
            ApplyShadowNoAdd(_verts, _uvs, _cols, start, end, offset, -pixelX, -pixelY, OutlineColor);
        }

        //
        // Center the mesh horizontally
        //
        for (int index = 0; index < _verts.size; index++)
        {
            Vector3 vector3 = _verts[index];
            // Half of the 1000-wide print rect set above; if rectWidth changes, this must change
            // with it.
            vector3.x -= 500;
            _verts[index] = vector3;
        }

        int numVerts = _verts.size;
        // Each glyph is a quad of 4 vertices and 6 indices, so the index count is vertices / 2 *
        // 3; for example, 40 vertices give 60 indices.
        int triangleCount = (numVerts>>1)*3;

        int[] triangles = new int[triangleCount];

        int actualCounter = 0;
        for (int i = 0; i < numVerts; i += 4)
        {
            triangles[actualCounter++] = i;
            triangles[actualCounter++] = i + 1;
            triangles[actualCounter++] = i + 2;

            triangles[actualCounter++] = i + 2;
            triangles[actualCounter++] = i + 3;
            triangles[actualCounter++] = i;

            // for quad :
            //  1. return value , (0 indexed) = 0,1,2,3,
            //  2. triangles
            //     triangle 1 ==> 0.1.2
            //     triangle 2 ==> 2.3.0
        }

        _mesh.Clear();

        _mesh.vertices = _verts.ToArray();
        _mesh.uv = _uvs.ToArray();
        _mesh.colors = _cols.ToArray();
        _mesh.triangles = triangles;
    }

    #endregion

    #region Mono Events ?

    /// <summary>
    ///     Executed ONCE When the gameobject loaded/active
    /// </summary>
    private void Awake()
    {
        _cachedTransform = transform;

        // Need to do this every time we instantiate.
        if (_firstInstance == null)
        {
            // Only the template finds _firstInstance unset and records itself; Instantiate copies
            // these fields, so clones keep pointing at the template.
            _firstInstance = gameObject;
            _firstInstanceParentTransform = _firstInstance.transform.parent;
        }

        // Reading .mesh gives this object its own mesh instance, so clones do not share geometry.
        _mesh = GetComponentInChildren<MeshFilter>().mesh;
        _mesh.MarkDynamic();

        _meshRenderer = GetComponentInChildren<MeshRenderer>().GetComponent<Renderer>();
        _meshRenderer.sharedMaterial = Mat;

        // The template stays hidden and only serves as the source for clones.
        if (gameObject == _firstInstance)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        SpectatorManager.ChangeCamEvent += _onChangeGameCam;
    }

    private void OnDisable()
    {
        SpectatorManager.ChangeCamEvent -= _onChangeGameCam;
    }

    private void _onChangeGameCam(object parm)
    {
    }

    /// <summary>
    ///     Execute when animation finished
    /// </summary>
    private void OnEndTween()
    {
        // add to text pool for recycling:
        _textPool.Add(this);

        // On deactivation, OnDisable unsubscribes from the camera event; a pooled object stays
        // inactive until StartAnimation turns it on again.
        if (gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    ///     Kill DOTween
    /// </summary>
    private void OnDestroy()
    {
        // Stops a destroyed object from staying in the shared pool.
        _textPool.Remove(this);
        DOTween.Kill(_cachedTransform);
    }

    #endregion

    #region Public Method ?

    /// <summary>
    ///     Update the position of text to follow a game object
    /// </summary>
    /// <param name="sourcePos">Source position of game object</param>
    public void UpdatePosition(Vector3 sourcePos)
    {
        // Keeps the current depth and follows only on X and Y.
        _cachedTransform.position = new Vector3(sourcePos.x, sourcePos.y, _cachedTransform.position.z);
    }

    #endregion

    #region Private Method ?

    /// <summary>
    ///     Set font color using building in color (assume all vertex is using this color)
    /// </summary>
    /// <param name="color">Color value to apply</param>
    private void SetColor(Color color)
    {
        _color = color;
        // The text block gets the given colour; the outline blocks keep OutlineColor and follow
        // only its alpha.
        Color32 colorTemp = color;
        Color outline = new Color(OutlineColor.r, OutlineColor.g, OutlineColor.b, OutlineColor.a*color.a);
        Color32 outlineTemp = Font.premultipliedAlphaShader ? NGUITools.ApplyPMA(outline) : outline;
        int textStart = ShowOutline ? _cols.size/5*4 : 0;

        for (int index = 0; index < _cols.size; index++)
        {
            _cols[index] = index < textStart ? outlineTemp : colorTemp;
        }

        // Only the colour array is rewritten on each tween step; its length matches the vertex
        // count set in BuildMesh.
        _mesh.colors = _cols.ToArray();
    }

    /// <summary>
    ///     Original NGUI function, rendering shadow without add
    /// </summary>
    private void ApplyShadowNoAdd(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols, int start,
        int end, int offset, float x, float y, Color c)
    {
        // Fonts using a premultiplied-alpha shader need the outline colour premultiplied in the
        // same way.
        Color32 col = Font.premultipliedAlphaShader ? NGUITools.ApplyPMA(c) : c;

        for (int i = start; i < end; ++i)
        {
            // Reads from the text block at the same position as i within its own block, so each
            // shadow vertex matches one text vertex.
            Vector3 v = verts.buffer[offset + i - start];
            v.x += x;
            v.y += y;
            verts.buffer[i] = v;

            cols.buffer[i] = col;

            // This is similar to original ApplyShadow function
            uvs.buffer[i] = uvs.buffer[offset + i - start];
        }
    }

    #endregion
}
