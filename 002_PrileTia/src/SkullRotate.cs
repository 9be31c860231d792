/*
 * Each frame turns this object toward a point at its own height, shifted sideways toward the main
 * camera. Both transforms are cached in Start.
 */
using UnityEngine;

public class SkullRotate : MonoBehaviour
{
    private Transform _cachedTransform;
    private Transform _camTransform;

    // Use this for initialization
    private void Start()
    {
        _cachedTransform = transform;
        _camTransform = Camera.main.transform;
    }

    // Update is called once per frame
    private void Update()
    {
        var myPos = _cachedTransform.position;
        var camPos = _camTransform.position;
        camPos.y = myPos.y;

        var target = camPos;
        target.x = myPos.x;
        // The sideways shift is half the depth gap. If the camera is 4 units further along z and
        // to the right, the target sits 2 units right of this object.
        target.x += Mathf.Sign((camPos - target).x)*Mathf.Abs((target - myPos).z)*0.5f;
        _cachedTransform.LookAt(target);
    }
}
