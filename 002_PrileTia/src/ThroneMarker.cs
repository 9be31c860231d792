/*
 * Keeps a static map from player index to throne transform, which other code can look up by index.
 * Each marker registers itself in Start and unregisters in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThroneMarker : MonoBehaviour
{
    private static Dictionary<int, Transform> _throne = new Dictionary<int, Transform>();

    public int PlayerIndex;

    private void Start()
    {
        SetTransform(PlayerIndex, transform);
    }

    private void OnDestroy()
    {
        RemoveTransform(PlayerIndex);
    }

    public static void SetTransform(int playerIndex, Transform tran)
    {
        // Assignment through the indexer means a second marker with the same index replaces the
        // first. Destroying either marker removes the entry.
        _throne[playerIndex] = tran;
    }

    public static Transform GetTransform(int playerIndex)
    {
        if (_throne.ContainsKey(playerIndex))
        {
            return _throne[playerIndex];                
        }
        return null;
    }

    public static void RemoveTransform(int playerIndex)
    {
        if (_throne.ContainsKey(playerIndex))
        {
            _throne.Remove(playerIndex);
        }
    }
}
