using GoPlaySDK;
using UnityEngine;

/// <summary>
/// Describes how a hero's asset bundle and skin are loaded.
/// </summary>
public class HeroSpawnInfo
{
    public int id; // 영웅 인덱스
    public string path; // 각 녀석들의 에셋 번들 경로
    public string bundle; // 번들 이름 
    public int SelectedSkin; // 스킨 로딩
    public int SelectedSkinIndex; // 스킨 로딩
}
