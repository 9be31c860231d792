/*
 * Makes a mesh blink by switching its materials' main texture between none and the original for
 * FlashDuration seconds. Start caches the renderer's materials and their textures in two parallel
 * lists, and Flash, the coroutine and RestoreTexture all index into them. Flash is ignored until
 * Start has run, while a flash is already running, or while the object is inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MeshFlash : MonoBehaviour
{
    public float FlashDuration = 0.2f;
    public MeshRenderer MeshRenderer;

    private readonly List<Texture> _meshRendererTextures = new List<Texture>();
    private Material[] _materials;
    private bool _isFlashing;
    private bool _doneInit = false;

    private void Start()
    {
        _materials = MeshRenderer.materials;
        foreach (var m in _materials)
        {
            _meshRendererTextures.Add(m.mainTexture);
        }
        _doneInit = true;
    }

    private void OnDisable()
    {
        if (_isFlashing)
        {
            // If the object is disabled mid-flash, the coroutine stops, so the original textures
            // are put back here; otherwise the mesh could stay untextured.
            StopAllCoroutines();
            RestoreTexture();
            _isFlashing = false;
        }
    }

    public void Flash()
    {
        if (!_doneInit || _isFlashing || _materials == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        _isFlashing = true;
        StartCoroutine(FlashCoroutine(FlashDuration));
    }

    private IEnumerator FlashCoroutine(float duration)
    {
        foreach (var material in _materials)
        {
            material.SetTexture("_MainTex", null);
        }

        var start = Time.time;
        // Each toggle waits a third of the duration. With 0.2 seconds the mesh goes blank,
        // textured and blank again at about 0, 0.067 and 0.133 seconds, then RestoreTexture runs
        // when the loop exits at about 0.2 seconds.
        var flashInteral = duration/3;
        var doFlash = false;
        while (Time.time - start < duration)
        {
            doFlash = !doFlash;
            for (var i = 0; i < _materials.Length; i++)
            {
                // Index i here matches the order in which Start cached the textures, so each
                // material gets its own original texture back.
                _materials[i].SetTexture("_MainTex", doFlash ? null : _meshRendererTextures[i]);
            }
            yield return new WaitForSeconds(flashInteral);
        }
        RestoreTexture();
        _isFlashing = false;
        yield return null;
    }

    public void RestoreTexture()
    {
        if (!_doneInit || _materials == null)
        {
            return;
        }
        for (var i = 0; i < _materials.Length; i++)
        {
            _materials[i].SetTexture("_MainTex", _meshRendererTextures[i]);
        }
    }
}
