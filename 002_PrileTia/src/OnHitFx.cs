/*
 * Removes itself Duration seconds after each enable. When AutoDestroy is set or no Pool list is
 * assigned, it destroys itself; otherwise it unparents, deactivates and adds itself to that list
 * for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnHitFx : MonoBehaviour
{
    public bool AutoDestroy;
    public float Duration;
    public bool UseHeroHeight;
    public bool LookAtTarget;

    public List<GameObject> Pool { get; set; }

    private float _remainingDuration;

    private void OnEnable()
    {
        _remainingDuration = Duration;
    }

    void Update()
    {
        _remainingDuration -= Time.deltaTime;
        if (_remainingDuration <= 0)
        {
            HandleRemove();
        }
    }

    public void Remove()
    {
        if (_remainingDuration <= 0)
            return;

        HandleRemove();
    }

    private void HandleRemove()
    {
        // Setting the value to -1 makes a later Remove call return early, so the object is not
        // destroyed or pooled twice.
        _remainingDuration = -1;
        transform.parent = null;

        if (AutoDestroy || Pool == null)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
            Pool.Add(gameObject);
        }
    }
}
