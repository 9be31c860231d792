/*
 * Lays child items evenly on a ring around RotationAxis and lets the inherited drag-and-momentum
 * rotation spin it. Each frame it restyles every item by how close it sits to furthestPoint, the
 * point where item 0 was first placed. Populate, or _populate on start, builds Items and caches
 * each item's base scale, widget depths, sprite colours and UIBase by index. _onUpdate reads those
 * caches only while _populated is set. When the base class reports momentum done, _centerOnChild
 * picks the item nearest that point and selects it, and _advanceTowardsTargetAngle springs the
 * ring round by the remaining angle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UICarousellCenter : UIInteractiveRotate
{
    public bool PopulateOnStart;
    public GameObject ItemPrefab;
    public bool ScaleItemByDistance;
    public bool ChangeSpriteColorByDistance;

    /// <summary>
    /// When set, _onAwake moves the carousel back along z by the z share of forward *
    /// ItemOffsetFromCenter; with forward (0,0,1) and 300, localPosition.z drops by 300.
    /// </summary>
    public bool OffsetCarousel = true;
    /// <summary>
    /// Key under which Populate looks for a List&lt;DATASET&gt; when it is given a single DATASET.
    /// </summary>
    public string ListKey = "list";
    /// <summary>
    /// Ring radius: each item's distance from the centre in local units.
    /// </summary>
    public float ItemOffsetFromCenter = 300;
    /// <summary>
    /// Scale factor applied at the far side of the ring (lerpVal 0); the front item gets 1.
    /// </summary>
    public float MinScale = 0.25f;
    public Color MinColor = Color.grey;

    public bool centerOnChild = true;
    public float springStrength = 8;

    /// <summary>
    /// Ring order: item i sits i interval angles round from item 0, and i is the key into every
    /// per-item cache below.
    /// </summary>
    public List<Transform> Items = new List<Transform>();

    public SpringPanel.OnFinished onFinished;

    /// <summary>
    /// Captured once in _onAwake, before any rotation, so they stay fixed while the ring turns.
    /// </summary>
    Vector3 worldForwardVec, worldUpVec;
    Vector3 dir;
    Vector3 furthestPoint;
    float worldDiameter;
    float lerpVal;
    /// <summary>
    /// Degrees still to turn while recentering; shrinks toward 0 each frame.
    /// </summary>
    float curAngle;
    float rotateDir = 1;
    /// <summary>
    /// -1 until _centerOnChild finds an item.
    /// </summary>
    int centeredIndex = -1;
    bool recenter;

    /// <summary>
    /// Base scales parallel to Items; _onUpdate multiplies these, not the current scale.
    /// </summary>
    List<Vector3> _itemScale = new List<Vector3>();

    Dictionary<int, List<ItemSpriteInfo>> _itemSpriteInfo = new Dictionary<int, List<ItemSpriteInfo>>();
    struct ItemSpriteInfo
    {
        public UISprite UISprite;
        public Color SpriteColor;
    }

    Dictionary<int, List<ItemWidgetInfo>> _itemWidgetInfo = new Dictionary<int, List<ItemWidgetInfo>>();
    struct ItemWidgetInfo
    {
        public UIWidget Widget;
        public int Depth;
    }

    /// <summary>
    /// Parallel to Items and may hold nulls, so index i still matches Items[i].
    /// </summary>
    List<UIBase> _itemUIBase = new List<UIBase>();

    /// <summary>
    /// Gates _onUpdate so caches are not read while Items is being rebuilt.
    /// </summary>
    bool _populated;

    protected override void _onAwake()
    {
        worldForwardVec = _transform.forward;
        worldUpVec = _transform.up;

        if (OffsetCarousel)
        {
            // Vector3.Project keeps only the part of the offset along the z axis.
            _transform.localPosition -= Vector3.Project((_transform.forward * ItemOffsetFromCenter), Vector3.forward);
        }
    }

    protected override void _onStart()
    {
        if (ItemPrefab != null)
        {
            // The prefab only serves as a template for _createItem, so it stays hidden.
            ItemPrefab.SetActive(false);
        }

        if (PopulateOnStart)
        {
            _populate();
        }
    }

    /// <summary>
    /// Accepts a List&lt;DATASET&gt;, or a DATASET holding one under ListKey; any other input gives
    /// an empty list, which still destroys the current items and leaves the ring empty.
    /// </summary>
    public void Populate(object itemData)
    {
        // Cleared before Items changes so _onUpdate stops indexing caches that no longer match.
        _populated = false;
        List<object> ret = new List<object>();

        if (itemData is List<DATASET>)
        {
            List<DATASET> list = (List<DATASET>)itemData;
            ret.AddRange(list.ToArray());
        }
        else if (itemData is DATASET)
        {
            DATASET dataset = (DATASET)itemData;
            if (dataset.ContainsKey(ListKey) && dataset[ListKey] is List<DATASET>)
            {
                List<DATASET> list = (List<DATASET>)dataset[ListKey];
                ret.AddRange(list.ToArray());
            }
        }

        // Subclass hook runs while the old items still exist.
        _cleanUp();

        for (int i = 0; i < Items.Count; i++)
        {
            if (Items[i] != null)
            {
                UnityEngine.Object.Destroy(Items[i].gameObject);
            }
        }
        Items.Clear();

        for (int i = 0; i < ret.Count; i++)
        {
            _createItem(ret[i], i);
        }

        _populate();
    }

    /// <summary>
    /// Does nothing with no items, which also avoids dividing by zero in the interval angle. The
    /// info lists and dictionaries are cleared first, so calling this again rebuilds them.
    /// </summary>
    protected void _populate()
    {
        _itemScale.Clear();
        _itemWidgetInfo.Clear();
        _itemSpriteInfo.Clear();
        _itemUIBase.Clear();

        if (Items.Count <= 0)
        {
            return;
        }

        // For example, 4 items give 90 degrees, placing items at 0, 90, 180 and 270 degrees round
        // the axis.
        float itemIntervalAngle = 360f / Items.Count;
        Vector3 initItemVec = -_transform.forward;

        for (int i = 0; i < Items.Count; i++)
        {
            Items[i].parent = _transform;
            // Item 0 sits at -forward * ItemOffsetFromCenter; each later item is that vector
            // turned a further interval angle about RotationAxis.
            Items[i].localPosition = Vector3.zero + Quaternion.AngleAxis(itemIntervalAngle * i, RotationAxis) * initItemVec * ItemOffsetFromCenter;
            _itemScale.Add(Items[i].localScale);

            _itemWidgetInfo.Add(i, new List<ItemWidgetInfo>());
            // Each widget's depth is stored as a baseline that _onUpdate offsets every frame.
            UIWidget[] widgets = Items[i].GetComponentsInChildren<UIWidget>();
            for (int j = 0; j < widgets.Length; j++)
            {
                _itemWidgetInfo[i].Add(new ItemWidgetInfo()
                {
                    Widget = widgets[j],
                    Depth = widgets[j].depth,
                });
            }

            _itemSpriteInfo.Add(i, new List<ItemSpriteInfo>());
            UISprite[] sprites = Items[i].GetComponentsInChildren<UISprite>();
            for (int j = 0; j < sprites.Length; j++)
            {
                _itemSpriteInfo[i].Add(new ItemSpriteInfo()
                {
                    UISprite = sprites[j],
                    SpriteColor = sprites[j].color,
                });
            }

            if (i == 0)
            {
                // furthestPoint is where item 0 sits at build time; worldDiameter is twice its
                // distance from the centre, e.g. radius 300 gives 600.
                furthestPoint = _transform.TransformPoint(Items[i].localPosition);
                worldDiameter = Vector3.Distance(_transform.position, furthestPoint) * 2f;
            }

            UIBase uibase = Items[i].GetComponentInChildren<UIBase>();
            if (centerOnChild && uibase != null)
            {
                // Item 0 starts at furthestPoint, so it starts selected and every other item is
                // locked.
                if (i == 0)
                {
                    uibase.UnLock();
                    uibase.DoSelect();
                }
                else
                {
                    uibase.Lock();
                    uibase.DoUnselect();
                }
            }
            _itemUIBase.Add(uibase);
        }

        _populated = true;
    }

    protected override void _onUpdate()
    {
        if (_populated)
        {
            // lerpVal is 1 at furthestPoint and 0 one diameter away along worldForwardVec.
            for (int i = 0; i < Items.Count; i++)
            {
                // Skips items with nothing to restyle: no scaling, no colour change and no
                // widgets.
                if (!ScaleItemByDistance && !ChangeSpriteColorByDistance && _itemWidgetInfo[i].Count <= 0)
                {
                    continue;
                }

                dir = Items[i].position - furthestPoint;
                dir = Vector3.Project(dir, worldForwardVec);
                // With diameter 600, an item 150 along forward from furthestPoint gives (600 -
                // 150) / 600 = 0.75.
                lerpVal = (worldDiameter - dir.magnitude) / worldDiameter;

                for (int j = 0; j < _itemWidgetInfo[i].Count; j++)
                {
                    // Closer items draw on top: with 4 items and lerpVal 0.75, depths rise by
                    // RoundToInt(3) = 3.
                    _itemWidgetInfo[i][j].Widget.depth = _itemWidgetInfo[i][j].Depth + (Mathf.RoundToInt(Mathf.Lerp(0, Items.Count, lerpVal)));
                }

                if (ScaleItemByDistance)
                {
                    // With MinScale 0.25 and lerpVal 0.75 the factor is 0.8125.
                    Items[i].localScale = _itemScale[i] * (Mathf.Lerp(MinScale, 1f, lerpVal));
                }

                if (ChangeSpriteColorByDistance)
                {
                    for (int j = 0; j < _itemSpriteInfo[i].Count; j++)
                    {
                        _itemSpriteInfo[i][j].UISprite.color = Color.Lerp(MinColor, _itemSpriteInfo[i][j].SpriteColor, lerpVal);
                    }
                }
            }

            // Runs after restyling, so the new rotation shows in next frame's styling.
            _advanceTowardsTargetAngle();
        }
    }

    protected void _createItem(object parm, int index)
    {
        // With no prefab nothing is created, so Items stays empty.
        if (ItemPrefab == null)
        {
            return;
        }
        GameObject newItem = UnityEngine.Object.Instantiate(ItemPrefab) as GameObject;
        newItem.name = "item_" + index;
        // Placed beside the prefab for now; _populate reparents it under the ring.
        newItem.transform.parent = ItemPrefab.transform.parent;
        newItem.transform.localPosition = ItemPrefab.transform.localPosition;
        newItem.transform.localScale = ItemPrefab.transform.localScale;
        newItem.SetActive(true);

        UIBase uib = newItem.GetComponent<UIBase>();
        if (uib != null)
        {
            // Index is set before Init so Init can use it.
            uib.Index = index;
            uib.Init(parm);
        }
        _onCreateItem(newItem, parm);

        Items.Add(newItem.transform);
    }

    protected void _centerOnChild()
    {
        Vector3 v1, v2;
        float angle;
        // Direction from the centre to the front point.
        Vector3 toCam = furthestPoint - _transform.position;
        centeredIndex = -1;
        // Local holding the best angle found so far; it is copied to the field of the same name
        // once an item is chosen.
        float curAngle = float.MaxValue;
        for (int i = 0; i < Items.Count; i++)
        {
            v1 = Items[i].transform.position - _transform.position;
            v2 = Vector3.Project(v1, worldUpVec);
            // v2 - v1 is the reverse of v1's component at right angles to worldUpVec, so the angle
            // compares each item's direction round the axis with the front direction, ignoring
            // height.
            angle = Vector3.Angle(-toCam, (v2 - v1));
            if (angle < curAngle)
            {
                curAngle = angle;
                centeredIndex = i;
            }
        }
        if (centeredIndex >= 0)
        {
            // The side of a world x plane through the centre gives the turn direction.
            Plane p = new Plane(Vector3.right, _transform.position);
            rotateDir = p.GetSide(Items[centeredIndex].transform.position) ? -1f : 1f;
            this.curAngle = curAngle;
            recenter = true;

            // Same selection rule as _populate: the centred item is unlocked and selected, every
            // other item locked.
            for (int i = 0; i < _itemUIBase.Count; i++)
            {
                if (_itemUIBase[i] != null)
                {
                    if (centeredIndex == i)
                    {
                        _itemUIBase[i].UnLock();
                        _itemUIBase[i].DoSelect();
                    }
                    else
                    {
                        _itemUIBase[i].Lock();
                        _itemUIBase[i].DoUnselect();
                    }
                }
            }
        }
    }

    protected virtual void _onCreateItem(GameObject go, object parm) { }
    protected virtual void _cleanUp() { }

    /// <summary>
    /// Each frame SpringLerp eases curAngle toward 0 and the difference is turned this frame. When
    /// a step falls below 0.01 the recenter ends and _onChildCentered fires, but that last small
    /// step is still applied.
    /// </summary>
    protected void _advanceTowardsTargetAngle()
    {
        if (!recenter)
        {
            return;
        }

        float delta = RealTime.deltaTime;
        float target = curAngle, actual = NGUIMath.SpringLerp(curAngle, 0f, springStrength, delta);
        float totalMove = target - actual;

        if (totalMove < 0.01f)
        {
            actual = 0;
            recenter = false;

            _onChildCentered();
        }
        curAngle -= totalMove;
        // Negative so the ring turns by the step, with rotateDir choosing the side.
        _transform.Rotate(RotationAxis * -totalMove * rotateDir);
    }

    /// <summary>
    /// The base class calls this every idle frame and on each press, so the target is recomputed
    /// repeatedly.
    /// </summary>
    protected override void _onMomentumDone()
    {
        if (centerOnChild)
        {
            _centerOnChild();
        }
    }

    protected virtual void _onChildCentered() { }
}
