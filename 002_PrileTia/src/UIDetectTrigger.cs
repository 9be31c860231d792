/*
 * Base for components that react to trigger colliders: Start forwards to the _onStart hook, and
 * subclasses override _handleTrigger.
 */
using UnityEngine;

public class UIDetectTrigger : MonoBehaviour
{
    public float ColliderRadius = 1f;
    public float ColliderHeight = 1f;

    public float Mass = 1f;
    public float AngularDrag = 0.05f;

    public string TriggerTag = "Trigger";

    void Start()
    {
        _onStart();
    }

    protected virtual void _handleTrigger(Collider other) { }
    protected virtual void _onStart() { }
}
