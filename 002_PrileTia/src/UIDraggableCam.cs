/*
 * Moves a camera rig through drag, momentum, scroll-wheel and two-finger pinch input, and keeps
 * the view inside the widget bounds of a scroll view. Press and Drag move the rig's transform and
 * build momentum. _onUpdate then applies zoom, momentum decay and bound constraints each frame.
 * SetZoom is where the zoom is clamped and where drag scale, scroll-view momentum and bounds are
 * rescaled before listeners are told the normalized zoom. Pivot turns the pivot transform by 180
 * degrees, animated with input paused or at once, and flips _camPivoted, which reverses the
 * zoom-anchoring shift. Game pause and game end, plus PauseCam, make every input handler return
 * early.
 */
using UnityEngine;
using Holoville.HOTween;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class UIDraggableCam : UINode {
	public UIScrollView ScrollView;
    public GameObject CamTransformObj;
	public Transform PivotTransform;
    public bool DragOnXZPlane;

    public bool UseStartZoomValue;
    public float minZoom;
    public float maxZoom;
    public float startZoom;
    
    public float PivotDuration;
	
    [HideInInspector]
	public float _rotation;

    [HideInInspector]
    public List<UIEventDelegate> OnSetupDoneDelegateList = new List<UIEventDelegate>();
    public List<UIEventDelegate> OnZoomDelegateList = new List<UIEventDelegate>();

	public Vector3 scale = Vector3.one;
    public bool AllowZoom = true;
    public string ZoomKey = "zoomfactor";
    public string SpectatorColliderLayer = "SpectatorCollider";

    public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;
	public bool smoothDragStart = true;
	public float momentumAmount = 35f;
	public float zoomFactor = 0.125f;
	public float touchZoomFactor = 2f;
    public float ZFocus = 1f;

    public bool ListenToGamePause = true;
    public bool ListenToGameEnd = true;
    public bool CheckPVPCamSpin = true;
    public int CameraSpinEventID = 39;

    Camera mCam;
	Transform mTrans;
	Transform rootForBounds;

	bool mPressed;
	Vector3 mMomentum = Vector3.zero;
	Bounds mBounds;
    Bounds startBound;
	float mScroll = 0f;
	UIRoot mRoot;
	bool mDragStarted;
    
    float zFocusValue;
    float zoomFocusValue;

    Vector3 startBottomLeft;
    Vector3 startTopRight;
    Vector3 minRect;
    Vector3 maxRect;

	int[] fingerID = new int[2] { -1, -1 };
	Vector3 startScale = Vector3.one;
	float scaleFactor = 1f;
	float lerpFactor = 1f;

	float _scrollWheelFactor = 1f;
    bool _camPivoted;
    bool _pause;
    bool _gameEnded;
    bool _enableZoom = true;

    Sequence _spinSeq;

    Vector3 _startZoomTouchPoint;
    bool _touchZooming;

    public Vector3 currentMomentum {
		set { mMomentum = value; }
		get { return mMomentum; }
	}

    DATASET zoomDelegateOutput = new DATASET();

    protected override void _onStart() {
        mCam = GetComponent<Camera>();
        mTrans = CamTransformObj.transform;
		mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        
		rootForBounds = (ScrollView != null) ? ScrollView.transform : null;
        
        if (mCam != null){
            // Removes the spectator collider layer from the culling mask so this camera does not
            // render objects on it.
            mCam.cullingMask &= ~(1 << LayerMask.NameToLayer(SpectatorColliderLayer));
        }

        // Without a scroll view there are no bounds to compute, so the component turns itself off.
        if (rootForBounds == null) {
			Debug.LogError(NGUITools.GetHierarchy(gameObject) + " needs the 'Root For Bounds' parameter to be set", this);
			enabled = false;
		}
        
        ScrollView.momentumAmount = momentumAmount * scale.x;
        startScale = scale;

        // Depth used when turning screen points into world points while zooming; with near 0.3,
        // far 1000 and ZFocus 1 it is 1000.
        zoomFocusValue = Mathf.Lerp(mCam.nearClipPlane, mCam.farClipPlane, ZFocus);

        // Screen-pixel corners of the camera viewport; a full-screen rect on a 1920-wide screen
        // gives x values 0 and 1920.
        startBottomLeft = new Vector3(mCam.rect.xMin * Screen.width, mCam.rect.yMin * Screen.height, zFocusValue);
        startTopRight = new Vector3(mCam.rect.xMax * Screen.width, mCam.rect.yMax * Screen.height, zFocusValue);

        // In a non-local game where the remote player index is not 0, the camera is spun after the
        // bounds exist. InitBound has to run first, because Pivot calls ResetCam and SetZoom, and
        // both read startBound.
        if (CheckPVPCamSpin &&
            !GameManager.IsGameTypeLocal() &&
            ClientBattleManager.Instance != null &&
            ClientBattleManager.RemotePlayerIndex != 0) {

            UIRaiseEvent.RaiseEventByID(CameraSpinEventID, null);

            InitBound();

            Pivot();

            _setupDone();
        }
        else {
            InitBound();

            _setupDone();
        }
	}

    protected override void _onDestroy() {
        // Killing the spin tween stops its callbacks from running on a destroyed component.
        if (_spinSeq != null) {
            _spinSeq.Kill();
        }
    }

    protected override void _onEnable() {
        if (ListenToGamePause) {
            GameManager.GamePauseEvent += _onGamePause;
        }

        if (ListenToGameEnd) {
            GameManager.GameStartEvent += _onGameStart;
            GameManager.GameEndEvent += _onGameEnd;
        }
    }

    /// <summary>
    /// The flags are read again here, so they must keep their enable-time values or the handlers
    /// stay subscribed.
    /// </summary>
    protected override void _onDisable() {
        if (ListenToGamePause) {
            GameManager.GamePauseEvent -= _onGamePause;
        }

        if (ListenToGameEnd) {
            GameManager.GameStartEvent -= _onGameStart;
            GameManager.GameEndEvent -= _onGameEnd;
        }
    }

    /// <summary>
    /// Captures the widget bounds as startBound, then resizes mBounds about its center by
    /// 1/scaleFactor. At scaleFactor 0.5 the allowed area doubles, which lets a zoomed-in view
    /// reach further.
    /// </summary>
    public void InitBound() {
        startBound = mBounds = NGUIMath.CalculateAbsoluteWidgetBounds(rootForBounds);
        mBounds.size = startBound.size / scaleFactor;

        minRect = new Vector3(mBounds.min.x, mBounds.min.y, mBounds.min.z);
        maxRect = new Vector3(mBounds.max.x, mBounds.max.y, mBounds.max.z);
    }

    void _setupDone() {
        if(UseStartZoomValue) {
            SetZoom(startZoom);
        }
        
        UIEventDelegate.Execute(OnSetupDoneDelegateList);
    }

    void _onCamSpin(int playerIndex) {
        Pivot();
    }

    void _onGamePause(object parm) {
        // Convert.ToBoolean turns a null parameter into false, which unpauses.
        _pause = Convert.ToBoolean(parm);
    }

    void _onGameStart(object parm) {
        _gameEnded = false;
    }

    void _onGameEnd(object parm) {
        _gameEnded = true;
    }

    public void PauseCam() {
        _pause = true;
    }

    public void UnPauseCam() {
        _pause = false;
    }

    public void EnableZoom() {
        _enableZoom = true;
    }

	public void DisableZoom() {
        _enableZoom = false;
	}

    public void CamIsNotPivoted() {
        _camPivoted = false;
    }

    public void CamIsPivoted() {
        _camPivoted = true;
    }

    /// <summary>
    /// Does nothing without a pivot transform. ResetCam first returns the rig to the origin at
    /// maximum zoom.
    /// </summary>
    public void Pivot() {
        if(PivotTransform != null) {
            ResetCam();
            
            if(PivotDuration > 0F) {
                PauseCam();

                _spinSeq = new Sequence();

                _spinSeq.autoKillOnComplete = true;
                
                // HOTween finds the public _rotation field by its name and animates it up by 180.
                // _onSpinUpdate applies it as a local Y rotation on each update, and input stays
                // paused until _onSpinDone.
                _spinSeq.Insert(0f, HOTween.To(this, PivotDuration, new TweenParms()
                    .Prop("_rotation", _rotation + 180F)
                    .OnUpdate(_onSpinUpdate)
                    .OnComplete(_onSpinDone)
                    .Ease(EaseType.EaseOutCirc)));

                _spinSeq.Play();
            }
            else {
                PivotTransform.Rotate(Vector3.up * 180F);

                _onSpinDone();
            }
        }
    }

    public void Contrain() {
        ConstrainToBounds(true);
    }

    void _onSpinUpdate() {
        PivotTransform.localRotation = Quaternion.Euler(Vector3.up * _rotation);
    }

    /// <summary>
    /// Bounds are taken again because the rotation changed the widgets' world bounds. Each
    /// completed spin toggles _camPivoted.
    /// </summary>
    void _onSpinDone() {
        InitBound();

        _camPivoted = !_camPivoted;

        UnPauseCam();
    }

    /// <summary>
    /// Projects the viewport corners to world space and asks NGUIMath.ConstrainRect how far that
    /// rectangle must move to fit inside minRect and maxRect. An empty bounds root returns zero, so
    /// nothing is constrained.
    /// </summary>
    Vector3 CalculateConstrainOffset() {
		if (rootForBounds == null || rootForBounds.childCount == 0) return Vector3.zero;
        
        Vector3 bLeft = mCam.ScreenToWorldPoint(startBottomLeft);
        Vector3 tRight = mCam.ScreenToWorldPoint(startTopRight);

        Vector2 min = minRect;
        Vector2 max = maxRect;

        // For dragging on the XZ plane, y and z are swapped so that the 2D constraint works on
        // world x and z.
        if(DragOnXZPlane) {
            bLeft = new Vector3(bLeft.x, bLeft.z, bLeft.y);
            tRight = new Vector3(tRight.x, tRight.z, tRight.y);

            min = new Vector2(minRect.x, minRect.z);
            max = new Vector2(maxRect.x, maxRect.z);
        }
		
        return (Vector3)NGUIMath.ConstrainRect(min, max, bLeft, tRight);
	}

	/// <summary>
	/// Constrain the current target position to be within the panel's bounds.
	/// </summary>

	public bool ConstrainToBounds(bool immediate) {
		if (mTrans != null && rootForBounds != null) {
            Vector3 constrain = CalculateConstrainOffset();

            if(DragOnXZPlane) {
                // Maps the 2D offset's y back onto world z.
                constrain = new Vector3(constrain.x, 0F, constrain.y);
            }

            // Returns true only when an offset was needed. The immediate mode moves at once, and
            // otherwise a world-space spring of strength 13 runs regardless of time scale.
            if (constrain.sqrMagnitude > 0f) {
				if (immediate) {
					mTrans.position -= constrain;
				} else {
					SpringPosition sp = SpringPosition.Begin(CamTransformObj, mTrans.position - constrain, 13f);
					sp.ignoreTimeScale = true;
					sp.worldSpace = true;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Start dragging the object.
	/// </summary>

	public void Press(bool isPressed) {
        // Press, Drag, Scroll and the update all return early after game end or while paused.
        if (_gameEnded) {
            return;
        }

        if (_pause) {
            return;
        }

        if (isPressed){
			// Each new press rearms smoothDragStart, so the first drag event after it is ignored.
			mDragStarted = false;
        }
		
		if (rootForBounds != null) {
			mPressed = isPressed;
			if (isPressed) {
				mMomentum = Vector3.zero;
				mScroll = 0f;

				// Remove all momentum on press
				SpringPosition sp = CamTransformObj.GetComponent<SpringPosition>();
				// Disabling the spring stops any constraint animation so the finger takes control
				// at once.
				if (sp != null) sp.enabled = false;
			}
			else if (dragEffect == UIDragObject.DragEffect.MomentumAndSpring) {
				// Constrain the UI to the bounds if possible
				ConstrainToBounds(false);
			}
		}
	}

	/// <summary>
	/// Drag the object along the plane.
	/// </summary>

	public void Drag(Vector2 delta) {
        if (_gameEnded) {
            return;
        }

        if (_pause) {
            return;
        }

        if (smoothDragStart && !mDragStarted) {
			mDragStarted = true;
			return;
		}

        // NGUI then decides whether the touch still counts as a click from how far it moved.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

        // Converts pixel deltas into UI-root units.
        if (mRoot != null) delta *= mRoot.pixelSizeAdjustment;
		
        // Scale is negated so the world appears to follow the finger. On the XZ plane, delta
        // (10,5) with scale 0.5 gives (-5,0,-2.5).
        Vector3 dragDelta = Vector3.zero;

        if(DragOnXZPlane) {
            dragDelta = new Vector3(delta.x, 0F, delta.y);

            dragDelta = Vector3.Scale(dragDelta, -scale);
        }
        else {
            Vector2 temp = Vector2.Scale(delta, -scale);

            dragDelta = (Vector3)temp;
        }

		// The momentum lerp below works out to adding 0.67 × 0.01 × momentumAmount of the move; at
		// 35 that is about 0.23 × dragDelta. Drag clamps immediately unless the effect is
		// MomentumAndSpring.
		Vector3 worldPos = mTrans.localPosition + dragDelta;
		mTrans.localPosition = worldPos;
		
		// Adjust the momentum
		mMomentum = Vector3.Lerp(mMomentum, mMomentum + dragDelta * (0.01f * momentumAmount), 0.67f);

		// Constrain the UI to the bounds if possible
		if (dragEffect != UIDragObject.DragEffect.MomentumAndSpring && ConstrainToBounds(true)) {
			mMomentum = Vector3.zero;
			mScroll = 0f;
		}
	}

	/// <summary>
	/// Mouse scroll wheel functionality.
	/// </summary>

	public void Scroll(float delta) {
        if (_gameEnded) {
            return;
        }

        if (_pause) {
            return;
        }

        if (enabled && NGUITools.GetActive(CamTransformObj)) {
			// A change of direction clears the accumulated scroll so the wheel reverses at once.
			if (Mathf.Sign(mScroll) != Mathf.Sign(delta)) mScroll = 0f;
			mScroll += delta * _scrollWheelFactor;
		}
	}

    protected override void _onUpdate() {
        if (_gameEnded) {
            return;
        }

        if (_pause) {
            return;
        }

        float delta = RealTime.deltaTime;
        // Any frame with two or more touches counts as zooming, which skips momentum handling
        // below.
        bool zooming = AllowZoom && _enableZoom && !(Input.touchCount < 2);

        if (AllowZoom && _enableZoom) {
            // The pinch is active only once both finger ids are set. Losing the two-touch count
            // clears them.
            if (fingerID[0] != -1 && fingerID[1] != -1) {
                if (Input.touchCount != 2) {
                    fingerID[0] = -1;
                    fingerID[1] = -1;
                    zooming = false;
                    _touchZooming = false;
                }
                else {
                    if (!_touchZooming) {
                        _touchZooming = true;
                        _startZoomTouchPoint = Input.mousePosition;
                    }

                    Vector2 t0 = Input.GetTouch(0).position;
                    Vector2 t1 = Input.GetTouch(1).position;
                    Vector2 t0o = Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition;
                    Vector2 t1o = Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition;

                    // Ratio of the finger distance now to last frame. Spreading from 100 to 110 px
                    // gives 1.1, so DoZoom gets (1 − 1.1) × 2 = −0.2 and the zoom shrinks by 20%.
                    float pinchScale = (t0 - t1).magnitude / (t0o - t1o).magnitude;
                    
                    Vector3 p = new Vector3(_startZoomTouchPoint.x, _startZoomTouchPoint.y, zoomFocusValue);
                    // The world point under the pinch start is sampled before and after the zoom.
                    // The rig then moves by that change, flattened onto the horizontal plane at
                    // its full length and reversed when pivoted, so the zoom stays anchored near
                    // that point.
                    Vector3 p0 = mCam.ScreenToWorldPoint(p);

                    DoZoom((1f - pinchScale) * touchZoomFactor);

                    Vector3 p1 = mCam.ScreenToWorldPoint(p);
                    Vector3 dir = p1 - p0;
                    float dirMag = dir.magnitude;
                    dir = Vector3.ProjectOnPlane(dir, Vector3.up);
                    dir = dir.normalized * dirMag;

                    mTrans.Translate(dir * (_camPivoted ? -1F : 1F));
                }
            }
            else if (Input.touchCount == 2) {
                if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Began) {
                    if (Input.GetTouch(1).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Began) {
                        fingerID[0] = Input.GetTouch(0).fingerId;
                        fingerID[1] = Input.GetTouch(1).fingerId;
                    }
                }
            }
        }

        // Scroll wheel zoom
	    if (AllowZoom && _enableZoom && mScroll != 0f) {
		    // The wheel zooms around the mouse position; one unit of scroll with zoomFactor 0.125
		    // multiplies the zoom by 0.875. Only scrolling with mScroll above zero shifts the rig
		    // toward the cursor.
		    Vector3 p = new Vector3(Input.mousePosition.x, Input.mousePosition.y, zoomFocusValue);
			Vector3 p0 = mCam.ScreenToWorldPoint(p);
			
			DoZoom(mScroll * -zoomFactor);
			if(mScroll > 0F) {
				Vector3 p1 = mCam.ScreenToWorldPoint(p);
				
				Vector3 dir = p1 - p0;
				float dirMag = dir.magnitude;
				dir = Vector3.ProjectOnPlane(dir, Vector3.up);
				dir = dir.normalized * dirMag;

                mTrans.Translate(dir * (_camPivoted ? -1F : 1F));
			}
			
            zooming = true;
		}
		
		if (zooming) {
            // While zooming, the leftover scroll decays with strength 9 unless an immediate clamp
            // clears it. The early return skips momentum.
            if (dragEffect != UIDragObject.DragEffect.MomentumAndSpring && ConstrainToBounds(true)) {
				mMomentum = Vector3.zero;
				mScroll = 0f;
			}
            else {

				mScroll = NGUIMath.SpringLerp(mScroll, 0f, 9f, delta);
			}
            
            return;
        }


		// A held press stops springs and discards scroll, so only Drag moves the rig.
		if (mPressed) {
            // Disable the spring movement
            SpringPosition sp = CamTransformObj.GetComponent<SpringPosition>();
            if (sp != null) sp.enabled = false;
            mScroll = 0f;
		}
		else {
			// Adjust the momentum
			mMomentum += scale * (mScroll * 20f);
			// When not zooming, leftover scroll is added to momentum at 20 × scale. The momentum
			// is then applied with damping, and the position is clamped immediately only for
			// DragEffect.None, otherwise by spring.
			mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);
			if(mMomentum.magnitude > 0.01F) {
				mTrans.localPosition += NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
				var restrictWithinBound = ConstrainToBounds(dragEffect == UIDragObject.DragEffect.None);

				if(!restrictWithinBound){
                    SpringPosition sp = CamTransformObj.GetComponent<SpringPosition>();
                    if (sp != null) sp.enabled = false;
				}

                return;
			}
            else {
				mScroll = 0f;
			}
		}

	    // Momentum below 0.01 keeps decaying so it reaches zero.
	    NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
    }

    /// <summary>
    /// Clears springs, momentum and scroll and puts the rig back at its local origin.
    /// </summary>
    public void ResetCam() {
        SpringPosition sp = CamTransformObj.GetComponent<SpringPosition>();
        if (sp != null) sp.enabled = false;

        mMomentum = Vector3.zero;
        mScroll = 0f;
        mTrans.localPosition = Vector3.zero;
        // The zoom goes back to maxZoom for either camera type, with scale and bounds updated.
        SetZoom(maxZoom);
    }
    
	private void DoZoom(float direction)
	{
		// The zoom change is relative. With a field of view of 60 and direction −0.2, it becomes
		// 48.
		if(mCam.orthographic){
			SetZoom(mCam.orthographicSize * (1f + direction));
		}
		else{
			SetZoom(mCam.fieldOfView * (1f + direction));
		}
	}

	private void SetZoom(float zoom)
	{
		// scaleFactor is zoom/maxZoom and lerpFactor is the 0–1 position between minZoom and
		// maxZoom. With min 20, max 60 and zoom 40 they are about 0.67 and 0.5.
		if(mCam.orthographic){
			mCam.orthographicSize = Mathf.Clamp(zoom, minZoom, maxZoom);
			scaleFactor = mCam.orthographicSize / maxZoom;
			lerpFactor = (mCam.orthographicSize - minZoom) / (maxZoom - minZoom);
		}
		else{
			mCam.fieldOfView = Mathf.Clamp(zoom, minZoom, maxZoom);
			scaleFactor = mCam.fieldOfView / maxZoom;
			lerpFactor = (mCam.fieldOfView - minZoom) / (maxZoom - minZoom);
		}
		// A smaller scale when zoomed in makes the same finger movement cover less world distance.
		scale = startScale * scaleFactor;

		ScrollView.momentumAmount = momentumAmount * scaleFactor;

        mBounds.size = startBound.size / scaleFactor;
        minRect = new Vector3(mBounds.min.x, mBounds.min.y, mBounds.min.z);
        maxRect = new Vector3(mBounds.max.x, mBounds.max.y, mBounds.max.z);
        
        zoomDelegateOutput[ZoomKey] = lerpFactor;

        // The output is set before the delegates run so that listeners can read the normalized
        // zoom under ZoomKey.
        OutputParameter = zoomDelegateOutput;
        UIEventDelegate.Execute(OnZoomDelegateList);
    }
}
