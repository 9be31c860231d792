/*
 * Builds one skinned character mesh from separately loaded body parts. LoadConfig reads a part and
 * color configuration, requests each part's asset, and counts parts off in _donePartLoading until
 * none are pending. It then either combines them in _startCombine or raises DoneCombine directly.
 * _startCombine first reparents attachment parts to bones (Attach), then merges the remaining
 * active skinned meshes (DoCombine, Combine). Combine packs the part textures into one atlas,
 * remaps the UVs and bone weights onto the RootBone hierarchy, and replaces the previous combined
 * mesh object. Shared state (_partDict, _partIDDict, _excludeList, _partsLoading) ties these steps
 * together and is cleared after each combine.
 */
using UnityEngine;
using System.Collections.Generic;


public class CombineSkinMesh : MonoBehaviour
{
	/// <summary>
	/// Raised after a combine finishes, or when loading completes with SkipCombine set; it is
	/// static, so handlers get the sending instance.
	/// </summary>
	public delegate void CombineSkinMeshEventHandler(CombineSkinMesh csm);
	public static event CombineSkinMeshEventHandler DoneCombine;
	
	public int ID;
	public bool hasNormalMaps = true;
	public bool inverseNormals = true;
	public Shader MaterialShader;
	public Shader Android_MaterialShader;
	public Shader IOS_MaterialShader;
	public int MaxAtlasSize = 2048;
	public string MainTextureKey = "_MainTex";
	public string BumpTextureKey = "_BumpMap";
	public string SrcMainTextureKey = "_MainTex";
	public string SrcBumpTextureKey = "_BumpMap";
	public Transform RootBone;
	public bool ReceiveShadow;
	public bool CastShadow;
	public bool SkipCombine;
	
	
	/// <summary>
	/// Skin tint written into vertex colors during Combine; white until a color lookup succeeds.
	/// </summary>
	private Color _skinColor = Color.white;
	private Color _hairColor = Color.white;
	/// <summary>
	/// Multiplied into the combined material's color.
	/// </summary>
	private Color _overallColor = Color.white;
	private Shader _materialShader;
	/// <summary>
	/// Loaded part object per part type (as int); filled by _doneLoadPart, emptied by DoCombine and
	/// _startCombine.
	/// </summary>
	private Dictionary<int, GameObject> _partDict = new Dictionary<int, GameObject>();
	/// <summary>
	/// Last part id per part type; Attach reads it to look up attachment data, and it is never
	/// cleared.
	/// </summary>
	private Dictionary<int, int> _partIDDict = new Dictionary<int, int>();
	private GameObject _meshGO;
	private Renderer _meshRenderer;
	/// <summary>
	/// Every transform under RootBone, RootBone included; its order defines the bone indices of the
	/// combined mesh.
	/// </summary>
	private Transform[] _targetBones = new Transform[0];
	/// <summary>
	/// Bone lookup by name; with duplicate names the last one found wins.
	/// </summary>
	private Dictionary<string, Transform> _bonesDict = new Dictionary<string, Transform>();
	private Transform _transform;
	private EntityCustomizable _entity;
	/// <summary>
	/// Part types that loaded parts ask to hide; grows as parts arrive within one LoadConfig.
	/// </summary>
	private List<int> _excludeList = new List<int>();
	/// <summary>
	/// Part types still pending; when it empties, loading counts as finished.
	/// </summary>
	private List<PART_ID> _partsLoading = new List<PART_ID>();
	/// <summary>
	/// True when finishing the load should trigger a combine; it is false whenever SkipCombine is
	/// set.
	/// </summary>
	private bool _combineAfterLoad;
	
	
	
	
	void Awake()
	{
		// The shader is taken from Android_MaterialShader; the other two shader fields are not
		// read here.
		_materialShader = Android_MaterialShader;
		
		_transform = transform;
		_entity = GetComponent<EntityCustomizable>();
		// RootBone must be assigned before Awake, or this throws.
		_targetBones = RootBone.GetComponentsInChildren<Transform>();
		for(int i = 0; i < _targetBones.Length; i++)
		{
			_bonesDict[_targetBones[i].name] = _targetBones[i];
		}
		
		
		// The events are static and shared by all entities, so each handler below checks that the
		// event is for its own entity.
		EntityCustomizable.EntityRefreshBakeEvent+= _onPartRefreshBake;
		EntityCustomizable.EntityRefreshPartsEvent+= _onPartRefresh;
		EntityCustomizable.EntityBakePartsEvent+= _onPartBake;
	}
	
	
	void OnDestroy()
	{
		// Unsubscribing keeps the static events from calling into a destroyed component.
		EntityCustomizable.EntityRefreshBakeEvent-= _onPartRefreshBake;
		EntityCustomizable.EntityRefreshPartsEvent-= _onPartRefresh;
		EntityCustomizable.EntityBakePartsEvent-= _onPartBake;
	}
	
	
	/// <summary>
	/// Holds the entity at identity rotation while attaching and combining, and restores the
	/// rotation afterwards. It clears the per-load state, so another combine needs a new
	/// LoadConfig. DoneCombine fires last.
	/// </summary>
	protected void _startCombine()
	{
		Quaternion pastQ = Quaternion.identity;
		if(_entity != null)
		{
			pastQ = _entity.CacheTransform.rotation;
			_entity.CacheTransform.rotation = Quaternion.identity;
		}
		
		Attach();
		
		DoCombine();
		
		_partsLoading.Clear();
		_partDict.Clear();
		_excludeList.Clear();
		
		
		if(_entity != null)
		{
			_entity.CacheTransform.rotation = pastQ;
		}
		if(DoneCombine != null)
		{
			DoneCombine(this);
		}
	}
	
	
	
	#region // Event Methods //
	/// <summary>
	/// Loads the given configuration and combines once every part has loaded.
	/// </summary>
	protected void _onPartRefreshBake(EntityCustomizable entity, object parm)
	{
		if(_entity == null)
		{
			return;
		}
		
		if(_entity == entity)
		{
			LoadConfig(parm as Dictionary<PART_ID, int>);
		}
	}
	
	
	
	
	/// <summary>
	/// Loads the configuration without combining; the parts stay as separate objects.
	/// </summary>
	protected void _onPartRefresh(EntityCustomizable entity, object parm)
	{
		if(_entity == null)
		{
			return;
		}
		
		if(_entity == entity)
		{
			LoadConfig(parm as Dictionary<PART_ID, int>, false);
		}
	}
	
	
	
	/// <summary>
	/// Combines whatever parts are currently loaded, without loading anything new.
	/// </summary>
	protected void _onPartBake(EntityCustomizable entity, object parm)
	{
		if(_entity == null)
		{
			return;
		}
		
		if(_entity == entity)
		{
			_startCombine();
		}
	}
	
	#endregion
	
	
	
	
	
	/// <summary>
	/// Missing keys fall back to id 0. All eight part types are marked pending before any is
	/// requested, so a part that finishes at once cannot empty the list early. Colors are set after
	/// the parts are requested.
	/// </summary>
	public void LoadConfig(Dictionary<PART_ID, int> config, bool combine = true)
	{
		_combineAfterLoad = !SkipCombine && combine;
		_excludeList.Clear();
		_partsLoading.Clear();
		
		int hairClrID = (config.ContainsKey(PART_ID.HAIR_COLOR))? config[PART_ID.HAIR_COLOR]: 0;
		int skinClrID = (config.ContainsKey(PART_ID.SKIN_COLOR))? config[PART_ID.SKIN_COLOR]: 0;
		int overallClrID = (config.ContainsKey(PART_ID.OVERALL_COLOR))? config[PART_ID.OVERALL_COLOR]: 0;
		int bodyID = (config.ContainsKey(PART_ID.BODY))? config[PART_ID.BODY]: 0;
		int hairID = (config.ContainsKey(PART_ID.HAIR))? config[PART_ID.HAIR]: 0;
		int hatID = (config.ContainsKey(PART_ID.HAT))? config[PART_ID.HAT]: 0;
		int shoulderID = (config.ContainsKey(PART_ID.SHOULDER))? config[PART_ID.SHOULDER]: 0;
		int armID = (config.ContainsKey(PART_ID.ARM))? config[PART_ID.ARM]: 0;
		int legID = (config.ContainsKey(PART_ID.LEG))? config[PART_ID.LEG]: 0;
		int backpackID = (config.ContainsKey(PART_ID.BACKPACK))? config[PART_ID.BACKPACK]: 0;
		int tailID = (config.ContainsKey(PART_ID.TAIL))? config[PART_ID.TAIL]: 0;
		
		
		
		_partsLoading.Add(PART_ID.BODY);
		_partsLoading.Add(PART_ID.HAIR);
		_partsLoading.Add(PART_ID.HAT);
		_partsLoading.Add(PART_ID.SHOULDER);
		_partsLoading.Add(PART_ID.ARM);
		_partsLoading.Add(PART_ID.LEG);
		_partsLoading.Add(PART_ID.BACKPACK);
		_partsLoading.Add(PART_ID.TAIL);
		
		_setPart(PART_ID.BODY, bodyID);
		_setPart(PART_ID.HAIR, hairID);
		_setPart(PART_ID.HAT, hatID);
		_setPart(PART_ID.SHOULDER, shoulderID);
		_setPart(PART_ID.ARM, armID);
		_setPart(PART_ID.LEG, legID);
		_setPart(PART_ID.BACKPACK, backpackID);
		_setPart(PART_ID.TAIL, tailID);
		_setSkinColor(skinClrID);
		_setHairColor(hairClrID);
		_setOverallColor(overallClrID);
		
		
		
		// Attachment objects from the previous configuration are destroyed before the new parts
		// replace them.
		if(_entity != null)
		{
			List<Attachment> al = _entity.GetAttachments();
			for(int i = 0; i < al.Count; i++)
			{
				Object.Destroy(al[i].gameObject);
			}
			_entity.AddAttachment(null);
		}
		
		
		// Without a combine, the old combined mesh is removed so it does not show alongside the
		// separate parts.
		if(!combine)
		{
			if(_meshGO != null)
			{
				Object.Destroy(_meshGO);
				_meshGO = null;
			}
		}
		
	}
	
	
	
	
	/// <summary>
	/// Looks up a color row; if one is found, it stores the RGB (alpha 1) and broadcasts the new
	/// color and the part change. If none is found, the previous color stays and no events fire.
	/// </summary>
	private void _setSkinColor(int colorID)
	{
		DATATABLE dt = RepoManager.GetRepoDataTable(RepoManager.Instance.ColorRepoID, colorID, "color");
		if(dt != null)
		{
			_skinColor = new Color(System.Convert.ToSingle(dt["r"]), System.Convert.ToSingle(dt["g"]), System.Convert.ToSingle(dt["b"]));
			CustomPartBase.RaiseSkinColorChange(new object[] {_skinColor});
			CustomPartBase.RaisePartChange(new object[] {PART_ID.SKIN_COLOR, colorID});
		}
	}
	
	
	
	
	private void _setHairColor(int colorID)
	{
		DATATABLE dt = RepoManager.GetRepoDataTable(RepoManager.Instance.ColorRepoID, colorID, "color");
		if(dt != null)
		{
			_hairColor = new Color(System.Convert.ToSingle(dt["r"]), System.Convert.ToSingle(dt["g"]), System.Convert.ToSingle(dt["b"]));
			CustomPartBase.RaiseHairColorChange(new object[] {_hairColor});
			CustomPartBase.RaisePartChange(new object[] {PART_ID.HAIR_COLOR, colorID});
		}
	}
	
	
	
	private void _setOverallColor(int colorID)
	{
		DATATABLE dt = RepoManager.GetRepoDataTable(RepoManager.Instance.ColorRepoID, colorID, "color");
		if(dt != null)
		{
			_overallColor = new Color(System.Convert.ToSingle(dt["r"]), System.Convert.ToSingle(dt["g"]), System.Convert.ToSingle(dt["b"]));
			CustomPartBase.RaiseColorChange(new object[] {_overallColor});
			CustomPartBase.RaisePartChange(new object[] {PART_ID.OVERALL_COLOR, colorID});
		}
	}
	
	
	
	
	/// <summary>
	/// A type already in _excludeList is not loaded and counts as done immediately. A part without
	/// both a "path" and a "bundle" also counts as done, so its slot stays empty.
	/// </summary>
	private void _setPart(PART_ID partType, int partID)
	{
		if(_excludeList.Contains((int) partType))
		{
			_donePartLoading(partType);
			return;
		}
		
		List<DATASET> partDS = RepoManager.GetRepoData(RepoManager.Instance.PartsRepoID, partID);
		
		if(partDS.Count > 0 && partDS[0].ContainsKey("path") && partDS[0].ContainsKey("bundle"))
		{
			ResourceManager.Load((string) partDS[0]["path"], 
				(string) partDS[0]["bundle"], 
				true, 
				_doneLoadPart, partDS[0], false);
		}
		else
		{
			_donePartLoading(partType);
		}
	}
	
	
	
	/// <summary>
	/// Completion callback for ResourceManager.Load. parm is the part's dataset row. It
	/// instantiates the first loaded item, replaces any earlier object of the same part type, and
	/// places it under the entity at identity local transform on the entity's layer.
	/// </summary>
	private void _doneLoadPart(List<AssetBundleItemInfo> itemInfoList, object parm)
	{
		if(parm != null && parm is DATASET)
		{
			DATASET pds = (DATASET) parm;
			
			if(itemInfoList.Count > 0 && pds.ContainsKey("part_type"))
			{
				int partID = System.Convert.ToInt32(pds["id"]);
				int partTypeInt = System.Convert.ToInt32(pds["part_type"]);
				PART_ID partType = (PART_ID) partTypeInt;
				
				if(_partDict.ContainsKey(partTypeInt) && _partDict[partTypeInt] != null)
				{
					Object.Destroy(_partDict[partTypeInt]);
					_partDict[partTypeInt] = null;
				}
				
				GameObject go = Object.Instantiate(itemInfoList[0].Obj) as GameObject;
				if(_entity != null)
				{
					go.transform.parent = _entity.CacheTransform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;
					
					Helper.SetTransformHierarchyLayer(go.transform, _entity.CacheTransform.gameObject.layer);
				}
				_partDict[partTypeInt] = go;
				_partIDDict[partTypeInt] = partID;
				
				CustomPartBase.RaisePartChange(new object[] {partTypeInt, partID});
				
				// Each "exclude" row adds a part type to hide. Every loaded part whose type is
				// excluded is deactivated, and DoCombine later skips inactive parts.
				if(pds.ContainsKey("exclude"))
				{
					List<DATATABLE> excA = pds.GetTableList("exclude");
					if(excA != null)
					{
						for(int i = 0; i < excA.Count; i++)
						{
							_excludeList.Add(System.Convert.ToInt32(excA[i].GetValue("part_type")));
						}
					}
				}
				
				for(int j = 0; j < _excludeList.Count; j++)
				{
					if(_partDict.ContainsKey(_excludeList[j]) && _partDict[_excludeList[j]] != null)
					{
						_partDict[_excludeList[j]].SetActive(false);
					}
				}
				
				_donePartLoading(partType);
			}
		}
	}
	
	
	
	/// <summary>
	/// Removes the finished type from the pending list; when the list becomes empty, this starts
	/// the combine or reports completion.
	/// </summary>
	private void _donePartLoading(PART_ID partType)
	{
		if(_partsLoading.Contains(partType))
		{
			_partsLoading.Remove(partType);
		}
		
		if(_partsLoading.Count <= 0)
		{
			if(_combineAfterLoad)
			{
				_startCombine();
			}
			else if(SkipCombine && DoneCombine != null)
			{
				DoneCombine(this);
			}
		}
	}
	
	
	/// <summary>
	/// Only active, non-attachment parts feed the mesh. Afterwards those part objects are
	/// destroyed, while attachment parts survive because Attach has already parented them to bones.
	/// </summary>
	public void DoCombine()
	{
		List<SkinnedMeshRenderer> smArray = new List<SkinnedMeshRenderer>();
		GameObject go = null;
		
		foreach(KeyValuePair<int, GameObject> kvp in _partDict)
		{
			go = kvp.Value;
			
			if(go != null && go.activeInHierarchy && go.GetComponent<Attachment>() == null)
			smArray.AddRange(go.GetComponentsInChildren<SkinnedMeshRenderer>());
		}
		
		Combine(smArray);
		
		
		foreach(KeyValuePair<int, GameObject> kvp in _partDict)
		{
			go = kvp.Value;
			
			if(go != null && go.GetComponent<Attachment>() == null)
			Object.Destroy(go);
		}
		
		_partDict.Clear();
		_combineAfterLoad = false;
	}
	
	
	
	
	
	
	
	/// <summary>
	/// Does nothing for an empty list. Otherwise it first destroys the previous combined object
	/// together with its atlas textures, material and mesh, so repeated combines do not leave them
	/// behind.
	/// </summary>
	public void Combine(List<SkinnedMeshRenderer> SMRs)
	{
		if(SMRs.Count <= 0)
		{
			return;
		}
		
		#region // Clear Prev GOs //
		if(_meshGO != null)
		{
			SkinnedMeshRenderer prevSMR = _meshGO.GetComponent<SkinnedMeshRenderer>();
			if(prevSMR != null)
			{
				Material prevMat = prevSMR.sharedMaterial;
				if(prevMat != null)
				{
					Texture prevTex = prevMat.HasProperty(MainTextureKey)? prevMat.GetTexture(MainTextureKey): null;
					if(prevTex != null)
					{
						Object.Destroy(prevTex);
					}
					prevTex = prevMat.HasProperty(BumpTextureKey)? prevMat.GetTexture(BumpTextureKey): null;
					if(prevTex != null)
					{
						Object.Destroy(prevTex);
					}
					Object.Destroy(prevMat);
				}
				if(prevSMR.sharedMesh != null)
				{
					Object.Destroy(prevSMR.sharedMesh);
				}
			}
			Object.Destroy(_meshGO);
		}
		#endregion
		
		
		Matrix4x4[] cBindposes;
		Dictionary<string,int> cBonesDict;
		#region // Containers //
		List<Vector3> cVertices = new List<Vector3>();
		List<Vector3> cNormals = new List<Vector3>();
		List<Vector4> cTangents = new List<Vector4>();
		List<Color> cColors = new List<Color>();
		List<int> cTriangles = new List<int>();
		List<Vector2> cUVs = new List<Vector2>();
		
		int vertIdx = 0;
		int uvIdx = 0;
		int subUVIdx = 0;
		int boneIdx = 0;
		int boneMask = 0;
		int[] cachedCounts = new int[3];
		
		List<Texture2D> cTextures = new List<Texture2D>();
		List<Texture2D> cNormalTextures = new List<Texture2D>();
		
		List<Transform> bArr = new List<Transform>();
		List<BoneWeight> bwArr = new List<BoneWeight>();
		List<Matrix4x4> bMats = new List<Matrix4x4>();
		#endregion
		
		
		// Appends each part's data in order. Triangle indices are shifted by the vertices already
		// added; for example, index 5 in a part that follows a 100-vertex part becomes 105.
		foreach(SkinnedMeshRenderer smr in SMRs)
		{
			int[] tris = smr.sharedMesh.triangles;
			foreach(int t in tris)
			{
				cTriangles.Add(t + vertIdx);
			}
			
			Vector3[] vertices = smr.sharedMesh.vertices;
			cVertices.AddRange(vertices);
			vertIdx+= vertices.Length;
			
			Vector3[] normals = smr.sharedMesh.normals;
			cNormals.AddRange(normals);
			
			Vector4[] tangents = smr.sharedMesh.tangents;
			cTangents.AddRange(tangents);
			
			Color[] meshColors = smr.sharedMesh.colors;
			foreach(Color c in meshColors)
			{
				// Vertex colors with alpha below 1 become white; all others take the skin color.
				cColors.Add((c.a < 1.0f)? Color.white: _skinColor);
			}
			
			Vector2[] uvs = smr.sharedMesh.uv;
			cUVs.AddRange(uvs);
			
			
			
			// One texture per material is added, in material order; this order is the index into
			// uvRects used below.
			Material[] mats = smr.sharedMaterials;
			for(int i = 0; i < mats.Length; i++)
			{
				cTextures.Add((Texture2D) mats[i].GetTexture(SrcMainTextureKey));
				if(hasNormalMaps)
				{
					cNormalTextures.Add((Texture2D) mats[i].GetTexture(SrcBumpTextureKey));
				}
			}
			
			
			
			
			
			// Bones & Weights
			Transform[] bones = smr.bones;
			bArr.AddRange(bones);
			cachedCounts[0]+= bones.Length;
			
			
			Matrix4x4[] poses = smr.sharedMesh.bindposes;
			bMats.AddRange(poses);
			cachedCounts[2]+= poses.Length;
		}
		
		
		Texture2D newTexture = new Texture2D(1, 1);
		// Packs with no padding, up to MaxAtlasSize, and marks the atlas no longer readable. Each
		// rect gives a texture's place in 0..1 atlas space.
		Rect[] uvRects = newTexture.PackTextures(cTextures.ToArray(), 0, MaxAtlasSize, true);
		
		
		Texture2D newNormalMap = new Texture2D(1, 1);
		// Only the main atlas's rects drive the UVs, so the normal atlas is sampled with the same
		// coordinates.
		if(hasNormalMaps)
		{
			newNormalMap.PackTextures(cNormalTextures.ToArray(), 0, MaxAtlasSize);
		}
		
		// Target bone indices come from names. A source bone whose name is not under RootBone
		// makes the boneLinks lookup throw. Each bindpose is stored at its bone's target index.
		cBindposes = new Matrix4x4[_targetBones.Length];
		cBonesDict = new Dictionary<string, int>(_targetBones.Length);
		for(int i = 0; i < _targetBones.Length; i++)
		{
			cBonesDict[_targetBones[i].name] = i;
		}
		
		int[] boneLinks = new int[bArr.Count];
		for(int i = 0; i < bArr.Count; i++)
		{
			boneLinks[i] = cBonesDict[bArr[i].name];
		}
		
		for(int i = 0; i < bMats.Count; i++)
		{
			cBindposes[boneLinks[i]] = bMats[i];
		}
		
		
		
		uvIdx = 0;
		subUVIdx = 0;
		
		List<int> subTris = new List<int>();
		// Second pass over the same list in the same order, so boneMask and uvIdx line up with the
		// flattened bones and the vertices gathered above.
		foreach(SkinnedMeshRenderer smr in SMRs)
		{
			BoneWeight[] meshBoneWeight = smr.sharedMesh.boneWeights;
			
			for(int bwIdx = 0; bwIdx < meshBoneWeight.Length; bwIdx++)
			{
				// boneMask offsets into the flattened bone list. A mesh whose bones follow a
				// 30-bone mesh reads boneLinks[30+i]. All four influences get remapped.
				meshBoneWeight[bwIdx].boneIndex0 = boneLinks[meshBoneWeight[bwIdx].boneIndex0 + boneMask];
				meshBoneWeight[bwIdx].boneIndex1 = boneLinks[meshBoneWeight[bwIdx].boneIndex1 + boneMask];
				meshBoneWeight[bwIdx].boneIndex2 = boneLinks[meshBoneWeight[bwIdx].boneIndex2 + boneMask];
				meshBoneWeight[bwIdx].boneIndex3 = boneLinks[meshBoneWeight[bwIdx].boneIndex3 + boneMask];
			}
			
			bwArr.AddRange(meshBoneWeight);
			cachedCounts[1]+= meshBoneWeight.Length;
			boneMask+= smr.bones.Length;
			
			
			if(smr.sharedMesh.subMeshCount > 1)
			{
				for(int si = 0; si < smr.sharedMesh.subMeshCount; si++)
				{
					int[] subSMTris = smr.sharedMesh.GetTriangles(si);
					subTris.Clear();
					subTris.AddRange(subSMTris);
					
					Vector2[] subUVs = smr.sharedMesh.uv;
					for(int sj = 0; sj < subUVs.Length; sj++)
					{
						// Per submesh, only vertices referenced by its triangles are written, each
						// at its own vertex index. A vertex shared by two submeshes takes the
						// rect of the later submesh.
						if(subTris.Contains(sj))
						{
							cUVs[uvIdx + sj] = new Vector2(Mathf.Lerp(uvRects[subUVIdx].xMin, uvRects[subUVIdx].xMax, subUVs[sj].x % 1.0f), 
								Mathf.Lerp(uvRects[subUVIdx].yMin, uvRects[subUVIdx].yMax, subUVs[sj].y % 1.0f));
						}
					}
					
					subUVIdx++;
				}
				// Advances by the full vertex count, because writes above land at uvIdx plus the
				// vertex index.
				uvIdx+= smr.sharedMesh.vertexCount;
			}
			else
			{
				Vector2[] subUVs = smr.sharedMesh.uv;
				for(int sj = 0; sj < subUVs.Length; sj++)
				{
					// Maps the UV into the part's atlas rect after wrapping to 0..1; for example,
					// u 0.4 in a rect spanning x 0.5 to 0.75 becomes 0.6.
					cUVs[uvIdx] = new Vector2(Mathf.Lerp(uvRects[subUVIdx].xMin, uvRects[subUVIdx].xMax, subUVs[sj].x % 1.0f), 
						Mathf.Lerp(uvRects[subUVIdx].yMin, uvRects[subUVIdx].yMax, subUVs[sj].y % 1.0f));
					uvIdx++;
				}
				subUVIdx++;
			}
		}
		
		
		// Uses the configured shader, otherwise a built-in Bumped Diffuse or Diffuse by
		// hasNormalMaps.
		Material combinedMaterial;
		if(_materialShader != null)
		{
			combinedMaterial = new Material(_materialShader);
		}
		else if(hasNormalMaps)
		{
			combinedMaterial = new Material(Shader.Find("Bumped Diffuse"));
		}
		else
		{
			combinedMaterial = new Material(Shader.Find("Diffuse"));
		}
		combinedMaterial.name = "MAT_" + gameObject.name;
		combinedMaterial.SetTexture(MainTextureKey, newTexture);
		combinedMaterial.color = _overallColor;
		if(hasNormalMaps)
		{
			combinedMaterial.SetTexture(BumpTextureKey, newNormalMap);
		}
		
		
		// Vertices are set before triangles, because Unity rejects triangle indices beyond the
		// current vertex count. All triangles go into a single submesh.
		Mesh combinedMesh = new Mesh();
		combinedMesh.name = gameObject.name;
		combinedMesh.vertices = cVertices.ToArray();
		combinedMesh.normals = cNormals.ToArray();
		combinedMesh.tangents = cTangents.ToArray();
		combinedMesh.colors = cColors.ToArray();
		combinedMesh.boneWeights = bwArr.ToArray();
		combinedMesh.uv = cUVs.ToArray();
		combinedMesh.triangles = cTriangles.ToArray();
		combinedMesh.bindposes = cBindposes;
		
		
		_meshGO = new GameObject(gameObject.name + "_Mesh");
		_meshGO.transform.parent = _transform;
		
		SkinnedMeshRenderer mr = _meshGO.AddComponent<SkinnedMeshRenderer>();
		mr.sharedMesh = combinedMesh;
		// The bone array must be _targetBones, because the bone weights and bindposes were
		// remapped to its indices.
		mr.bones = _targetBones;
		mr.rootBone = RootBone;
		mr.updateWhenOffscreen = true;
		mr.receiveShadows = ReceiveShadow;
		mr.castShadows = CastShadow;
		
		_meshRenderer = _meshGO.GetComponent<Renderer>();
		_meshRenderer.material = combinedMaterial;
		
		// Flips the mesh inside out: normals are negated and the first two indices of each
		// triangle are swapped, so (0,1,2) becomes (1,0,2) and the winding reverses.
		if(inverseNormals)
		{
			Vector3[] vn = combinedMesh.normals;
			for(int n = 0; n < vn.Length; n++)
			{
				vn[n] =- vn[n];
			}
			combinedMesh.normals = vn;
			
			for(int m = 0; m < combinedMesh.subMeshCount; m++)
			{
				int[] trilist = combinedMesh.GetTriangles(m);
				
				for(int j = 0; j < trilist.Length; j+=3)
				{
					int temp = trilist[j + 0];
					trilist[j + 0] = trilist[j + 1];
					trilist[j + 1] = temp;
				}
				
				combinedMesh.SetTriangles(trilist, m);
			}
		}
		
		
		Helper.SetTransformHierarchyLayer(_meshGO.transform, _transform.gameObject.layer);
		
		// The culling mode ends as CullUpdateTransforms.
		Animator hostAnim = GetComponent<Animator>();
		if(hostAnim)
		{
			hostAnim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			hostAnim.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
		}
	}
	
	
	
	
	
	/// <summary>
	/// Requires _entity, which is dereferenced at the end without a check. The part id recorded
	/// for each slot type is used as the parts repo id here.
	/// </summary>
	public void Attach()
	{
		// Parts flagged "is_attachment" are parented to the bone named by "attach_point", if that
		// bone exists, at identity local transform. Those carrying an Attachment component get the
		// entity as host and are registered with it together.
		List<Attachment> attachmentList = new List<Attachment>();
		GameObject go = null;
		
		int key = 0;
		List<DATASET> partDS = null;
		bool isAttach = false;
		string attachPoint = string.Empty;
		
		foreach(KeyValuePair<int, GameObject> kvp in _partDict)
		{
			key = kvp.Key;
			go = kvp.Value;
			
			Attachment att = null;
			
			isAttach = false;
			attachPoint = string.Empty;
			
			partDS = RepoManager.GetRepoData(RepoManager.Instance.PartsRepoID, _partIDDict[key]);
			if(partDS != null && partDS.Count > 0)
			{
				if(partDS[0].ContainsKey("is_attachment"))
				{
					isAttach = System.Convert.ToBoolean(partDS[0]["is_attachment"]);
				}
				if(partDS[0].ContainsKey("attach_point"))
				{
					attachPoint = (string) partDS[0]["attach_point"];
				}
			}
			
			if(go != null && isAttach)
			{
				if(_bonesDict.ContainsKey(attachPoint))
				{
					go.transform.parent = _bonesDict[attachPoint].transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;
				}
				
				att = go.GetComponent<Attachment>();
				if(att != null)
				{
					att.SetHost(_entity);
					attachmentList.Add(att);
				}
			}
		}
		
		_entity.AddAttachment(attachmentList);
	}
}
