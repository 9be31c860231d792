/*
 * Turns its transform about RotationAxis from drag input, then keeps turning on decaying momentum
 * after release. The public Press/Drag/Scroll methods route into overridable _on hooks. Update
 * first runs _onUpdate, then applies momentum while not pressed, and calls _onMomentumDone once
 * momentum falls to minMomentum.
 */
using UnityEngine;

public class UIInteractiveRotate : MonoBehaviour
{
    public Vector3 RotationAxis = Vector3.up;
    public Vector2 scale = Vector2.one;
    public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;
    public bool smoothDragStart = true;
    public float momentumAmount = 35f;
    public float minMomentum = 0.01f;
    public float scrollWheelFactor;

    protected UnityEngine.Transform _transform;
    protected bool mPressed = false;
    protected Vector2 mMomentum = Vector2.zero;
    protected float mScroll = 0f;
    protected Vector3 mDragAxis = Vector3.right;
    protected bool mDragStarted;

    public Vector2 currentMomentum
    {
        set { mMomentum = value; }
        get { return mMomentum; }
    }

    void Awake()
    {
        _transform = this.transform;
        // Screen direction that drives rotation; with RotationAxis up it is right, so horizontal
        // drags spin about y.
        mDragAxis = Vector3.Cross(RotationAxis, Vector3.forward);
        _onAwake();
    }

    void Start()
    {
        _onStart();
    }

    public void Press(bool isPressed) { _onPress(isPressed); }
    public void DragStart() { _onDragStart(); }
    public void Drag(Vector2 delta) { _onDrag(delta); }
    public void DragEnd() { _onDragEnd(); }
    public void Scroll(float delta) { _onScroll(delta); }

    void Update()
    {
        // Subclass work runs before this frame's momentum rotation.
        _onUpdate();

        float delta = RealTime.deltaTime;

        if (mPressed)
        {
            mScroll = 0f;
        }
        else
        {
            // Scroll input is added to momentum at 20 times its value, then decays.
            mMomentum += scale * (mScroll * 20f);
            mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);

            if (mMomentum.magnitude > minMomentum)
            {
                // SpringDampen decays the momentum and returns this frame's share, which is
                // projected onto the drag axis and applied with a sign.
                Vector3 v = NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
                Vector3 computed = Vector3.Project(v, mDragAxis);
                float value = Mathf.Cos(Vector3.Angle(computed, mDragAxis)) < 0 ? -1 : 1;

                _transform.Rotate(RotationAxis * computed.magnitude * value);
                // Returns early, so the dampening at the end is not applied twice this frame.
                return;
            }
            else
            {
                mScroll = 0f;
                // Runs on every idle frame while not pressed, not just once.
                _onMomentumDone();
            }
        }

        // Reached while pressed or once momentum is spent, so leftover momentum keeps decaying.
        NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
    }

    protected virtual void _onAwake() { }
    protected virtual void _onStart() { }
    protected virtual void _onUpdate() { }

    protected virtual void _onPress(bool isPressed)
    {
        if (isPressed)
        {
            // A fresh press re-arms smoothDragStart for the next gesture.
            mDragStarted = false;
        }
        mPressed = isPressed;
        if (isPressed)
        {
            // Touching stops momentum at once and raises _onMomentumDone straight away.
            mMomentum = UnityEngine.Vector2.zero;
            _onMomentumDone();
        }
    }

    protected virtual void _onDrag(Vector2 delta)
    {
        // Drops the first drag event of a gesture, so the initial jump does not rotate.
        if (smoothDragStart && !mDragStarted)
        {
            mDragStarted = true;
            return;
        }

        Vector2 dDelta = Vector2.Scale(delta, -scale);
        Vector3 computed = Vector3.Project(dDelta, mDragAxis);
        float value = Mathf.Cos(Vector3.Angle(computed, mDragAxis)) < 0 ? -1 : 1;

        _transform.Rotate(RotationAxis * computed.magnitude * value);
        // With momentumAmount 35, 0.35 * dDelta is added and then blended at 0.67, adding about
        // 0.23 * dDelta.
        mMomentum = Vector2.Lerp(mMomentum, mMomentum + dDelta * (0.01f * momentumAmount), 0.67f);

        // Any other drag effect clears momentum on every drag, so rotation stops when released.
        if (dragEffect != UIDragObject.DragEffect.MomentumAndSpring)
        {
            mMomentum = Vector2.zero;
            mScroll = 0f;
            _onMomentumDone();
        }
    }

    protected virtual void _onDragStart() { }

    protected virtual void _onDragEnd() { }

    protected virtual void _onMomentumDone() { }

    protected virtual void _onScroll(float delta) { }
}
