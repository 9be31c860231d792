/*
 * Spawns an artifact prefab under this marker and sets it up once the battle is ready. Start reads
 * the repository row for SpawnId and loads its asset asynchronously. The load callback
 * instantiates the asset as a child at the marker's position, copies HideMesh onto it and raises a
 * UI event. When the battle manager reports ready, the artifact receives the marker's lane and
 * player indices one time only. Game end destroys the spawned instance.
 */
using UnityEngine;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;

public class ArtifactMarker : MonoBehaviour 
{
	public int LaneIndex;
	public int PlayerIndex;
	public bool HideMesh;
    
	private GameObject artifact;
	private ClientArtifact _clientArtifact;
    private bool _doneArtifactInit;

	void Start () 
	{
		SpawnArtifact();
	}

	public int SpawnId = 999;

	private void SpawnArtifact()
	{
		// Only the first row is read, so the repository must return at least one row for SpawnId.
		// The "path_child" key is used in place of "path" when the row has it.
		List<DATASET> artifactObjs = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, SpawnId);

		string pathKey = artifactObjs[0].ContainsKey("path_child") ? "path_child" : "path";
		HeroSpawnInfo heroSpawnInfo = new HeroSpawnInfo { id = SpawnId, path = (string)artifactObjs[0][pathKey], bundle = (string)artifactObjs[0]["bundle"] };
		ResourceManager.Load(heroSpawnInfo.path, heroSpawnInfo.bundle, true, _doneLoadArtifact);
	}

	private void _doneLoadArtifact(System.Collections.Generic.List<AssetBundleItemInfo> arg1, object arg2)
	{
		// The UI event below is raised whether or not an object was instantiated here.
		if (arg1 != null && arg1.Count > 0)
		{
			if (arg1 [0].Obj != null) {
				GameObject obj = arg1 [0].Obj as GameObject;
				if (obj != null) {
					artifact = GameObject.Instantiate(obj) as GameObject;
					artifact.transform.position = this.transform.position;
					artifact.transform.parent = this.transform;
					// The BattleReady handler checks this reference. The prefab is expected to
					// carry a ClientArtifact component.
					_clientArtifact = artifact.GetComponent<ClientArtifact>();
					_clientArtifact.HideMesh = HideMesh;
				}
            }
        }

		if(RaiseEvent)
			UIRaiseEvent.RaiseEventByID(ArtifactSpawnedEventID, null);
	}

	private void ClientBattleManagerOnBattleReady(object sender, BattleReadyEventArgs battleReadyEventArgs)
    {
        // Init runs at most once, and only if the load callback has already set _clientArtifact. A
        // BattleReady that arrives before the load finishes does nothing.
        if (_clientArtifact != null && !_doneArtifactInit)
        {
            _doneArtifactInit = true;
            _clientArtifact.Init(LaneIndex, PlayerIndex);
        }
    }

	public bool RaiseEvent = true;
	public int ArtifactSpawnedEventID = 51;

	void OnEnable () {
		GameManager.GameEndEvent += _onGameEnd;

        ClientBattleManager.BattleReady += ClientBattleManagerOnBattleReady;
	}
	
	void OnDisable () {
        GameManager.GameEndEvent -= _onGameEnd;

        ClientBattleManager.BattleReady -= ClientBattleManagerOnBattleReady;
    }

    /// <summary>
    /// Only the spawned instance is destroyed. The marker stays and does not spawn again.
    /// </summary>
    void _onGameEnd(object parm){
        if(artifact != null){
            Destroy(artifact);
        }
    }
}
