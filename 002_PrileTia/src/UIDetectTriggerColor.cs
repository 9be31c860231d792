/*
 * Recolours every material of child skinned meshes when _handleTrigger gets a collider carrying
 * UITriggerBoxColor, using that box's shader property key and colour.
 */
using UnityEngine;

public class UIDetectTriggerColor : UIDetectTrigger
{
    SkinnedMeshRenderer[] smr;

    protected override void _onStart()
    {
        // Cached once at start, so renderers added later are not recoloured.
        smr = GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    protected override void _handleTrigger(Collider other)
    {
        UITriggerBoxColor uitbc = other.gameObject.GetComponent<UITriggerBoxColor>();
        if (uitbc != null)
        {
            string key = uitbc.Key;
            Color newColor = uitbc.BoxColor;
            for (int i = 0; i < smr.Length; i++)
            {
                for (int j = 0; j < smr[i].materials.Length; j++)
                {
                    // Renderer.materials returns this renderer's own instances, so other users of
                    // the shared material are unaffected.
                    smr[i].materials[j].SetColor(key, newColor);
                }
            }
        }
    }
}
