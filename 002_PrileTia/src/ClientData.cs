using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A downloaded asset bundle and the version it was loaded at (ResourceManager._loadedBundle).
/// </summary>
public class AssetBundleInfo
{
	public AssetBundle Bundle;
	public int Version;
}

/// <summary>
/// One object ResourceManager.Load delivers: Index is its position in the requested name list.
/// </summary>
public class AssetBundleItemInfo
{
	public int Index;
	public string Name;
	public string BundleName;
	public UnityEngine.Object Obj;
}

/// <summary>
/// An entry of UIManager's page history.
/// </summary>
public class PrevPageInfo
{
	public int ID;
	public object Parm;
}

/// <summary>
/// Prefab of a projectile view, cached per player and projectile type; QualifiedName keys the prefab cache.
/// </summary>
public class ProjectileSpawnData
{
	public string Bundle;
	public string Prefab;
	public string HitFxPrefab;
	public string QualifiedName;
}

/// <summary>
/// Prefab of a trap view, cached per player and trap id.
/// </summary>
public class TrapSpawnData
{
	public string Bundle;
	public string Prefab;
	public string HitFxPrefab;
	public string QualifiedName;
}

/// <summary>
/// Layer is a layer mask (1 &lt;&lt; layer); CamDepth is the blur camera depth for popups on it.
/// </summary>
[Serializable]
public class UIBlurCamLayer
{
	public int Layer;
	public int CamDepth;
}

/// <summary>
/// An AI of the AI repo: its id and its behaviour trees.
/// </summary>
public class AIInfo
{
	public int id;
	public List<AIBehaviorTreeInfo> behaviorTree;
}
