/*
 * Shows an energy bar under the Guanyu2 hero's HUD, drawn as a mesh whose one edge moves with the
 * energy fraction. The first instance set up becomes a hidden template. GetCharge hands out pooled
 * or cloned copies and binds each one to a hero. Each LateUpdate redraws the bar when the energy
 * changes and keeps it under the hero's HUD. Once the hero is gone, LateUpdate deactivates the
 * instance and puts it back in the pool.
 */
using PrileTia.Nornelia.BattleLogic;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain;
using UnityEngine;

public class Guanyu2Charge : HeroHud
{
    public Color ChargeColor;
    private int _prevCharge;
    private int _maxCharge;

    private ClientGuanyu2 _guanyu2;

    private static GameObject _firstInstanceParent;
    private static GameObject _firstInstance;
    private static Transform _firstInstanceTransform;
    private static Transform _firstInstanceParentTransform;
    /// <summary>
    /// Released bars waiting to be reused, taken from the end.
    /// </summary>
    private static readonly List<Guanyu2Charge> ChargePool = new List<Guanyu2Charge>();

    protected override void SetUpInstance()
    {
        base.SetUpInstance();

        if (_firstInstance == null)
        {
            _firstInstance = gameObject;
            _firstInstanceTransform = _firstInstance.transform;
            _firstInstanceParent = _firstInstanceTransform.parent.gameObject;
            _firstInstanceParentTransform = _firstInstanceParent.transform;
            _origScale = _firstInstanceTransform.localScale;

            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns null when the holder, the template or its parent is missing, or the holder's health
    /// bar is not set up yet. Callers must handle that case.
    /// </summary>
    public static Guanyu2Charge GetCharge(ClientGuanyu2 holder)
    {
        if (holder == null || _firstInstanceParent == null || _firstInstance == null || !holder.InitHealthBar)
        {
            return null;
        }

        Guanyu2Charge inst;

        var numAvailable = ChargePool.Count;
        if (numAvailable == 0)
        {
            var instCont = (GameObject)Instantiate(_firstInstance);

            if (instCont == null)
            {
                return null;
            }

            // The clone goes under the template's parent, so it shares the same HUD space.
            instCont.transform.parent = _firstInstanceParentTransform;
            inst = instCont.GetComponent<Guanyu2Charge>();

            if (inst == null)
            {
                return null;
            }
        }
        else
        {
            inst = ChargePool[numAvailable - 1];
            ChargePool.RemoveAt(numAvailable - 1);
        }

        inst.Init(holder);
        return inst;
    }

    private void Init(ClientGuanyu2 holder)
    {
        _guanyu2 = holder;
        // The bar counts as full when energy reaches the omni-slash activation cost.
        _maxCharge = holder.OmniSlashActivateCost;
        gameObject.SetActive(true);
        enabled = true;
        transform.localScale = _origScale;
        // A previous charge no Energy value matches forces a redraw on the first LateUpdate.
        _prevCharge = int.MinValue;
    }

    //One Cross to Rule them All
    private void UpdateCharge(float value)
    {
        // Moves the x of vertices 0 and 1 to value - 0.5, so a fraction from 0 to 1 maps to -0.5
        // through 0.5. For example, energy 30 of 60 puts that edge at 0.
        _verts[0] = new Vector3(value - 0.5f, _verts[0].y, _verts[0].z);
        _verts[1] = new Vector3(value - 0.5f, _verts[1].y, _verts[1].z);
        _mesh.vertices = _verts;

        var cols32 = new Color32[4];
        cols32[0] = ChargeColor;
        cols32[1] = ChargeColor;
        cols32[2] = ChargeColor;
        cols32[3] = ChargeColor;
        _mesh.colors32 = cols32;
    }

    private void LateUpdate()
    {
        // Once the holder is destroyed, the bar returns itself to the pool instead of being
        // destroyed.
        if (_guanyu2 == null || _guanyu2.CachedTransform == null)
        {
            Deactivate();
            ChargePool.Add(this);
            return;
        }

        if (_prevCharge != _guanyu2.Energy)
        {
            _prevCharge = _guanyu2.Energy;
            // The float cast keeps the fraction from being cut off. In integer division 30 / 60
            // would be 0.
            UpdateCharge((float)_prevCharge / _maxCharge);
        }

        var basePos = _guanyu2.Hud.transform.position;
        // Example: with a HUD height of 0.2 and a bar Height of 0.1, the bar sits 0.2 below the
        // HUD's centre.
        basePos.y -= ((_guanyu2.Hud.Height / 2) + Height);

        CachedTransform.position = basePos;
    }
}
