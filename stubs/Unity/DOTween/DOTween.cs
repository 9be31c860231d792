// Stand-in for the DOTween tween library (DG.Tweening), written from the game's calls: transform shortcuts,
// virtual and getter/setter tweens and sequences, advanced each frame by the engine's FrameUpdate hook and dropped on an engine reset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease { Linear, OutExpo, OutBounce }

	public enum PathType { CatmullRom }

	public enum PathMode { Full3D }

	public enum RotateMode { LocalAxisAdd }

	public delegate void TweenCallback();

	public static class DOTween
	{
		internal static readonly List<Tween> Active = new List<Tween>();

		static DOTween()
		{
			Engine.FrameUpdate += Update;
			Engine.Resetting += Active.Clear;
		}

		public static Sequence Sequence() { return Add(new Sequence()); }

		public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
		{
			return Add(new Tweener(null, duration, tw =>
			{
				Color s = getter();
				return k => setter(new Color(s.r + (endValue.r - s.r) * k, s.g + (endValue.g - s.g) * k, s.b + (endValue.b - s.b) * k, s.a + (endValue.a - s.a) * k));
			}));
		}

		public static int Kill(object target)
		{
			var hit = Active.FindAll(t => t.target == target);
			foreach (var t in hit) t.Kill();
			return hit.Count;
		}

		internal static T Add<T>(T t) where T : Tween
		{
			Active.Add(t);
			return t;
		}

		static void Update(float dt)
		{
			foreach (var t in Active.ToArray()) t.Step(dt);
		}
	}

	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, Action<float> onVirtualUpdate)
		{
			return DOTween.Add(new Tweener(null, duration, tw => k => onVirtualUpdate(from + (to - from) * k)));
		}
	}

	public abstract class Tween
	{
		internal object target;
		/// <summary>
		/// A tween given no SetEase defaults to Linear, the first member of the enum, whereas real
		/// DOTween defaults to OutQuad.
		/// </summary>
		internal Ease ease;
		internal AnimationCurve curve;
		internal bool relative, killed, fired;
		internal TweenCallback onComplete;
		float _elapsed;

		internal abstract float Duration { get; }
		internal abstract void Goto(float t);

		/// <summary>
		/// Empty, because tweens here have no paused state: each one is stepped from the frame
		/// after it is added to Active.
		/// </summary>
		public void Play() { }

		public void Kill(bool complete = false)
		{
			if (killed) return;
			if (complete) Goto(Duration);
			killed = true;
			DOTween.Active.Remove(this);
		}

		internal void Step(float dt)
		{
			if (killed) return;
			_elapsed = Math.Min(_elapsed + dt, Duration);
			Goto(_elapsed);
			if (_elapsed >= Duration) Kill();
		}

		internal void Fire()
		{
			if (fired || killed) return;
			fired = true;
			if (onComplete != null) onComplete();
		}

		internal float Eval(float k)
		{
			if (curve != null) return curve.Evaluate(k);
			switch (ease)
			{
				case Ease.OutExpo: return k >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * k);
				case Ease.OutBounce:
					if (k < 1 / 2.75f) return 7.5625f * k * k;
					if (k < 2 / 2.75f) { k -= 1.5f / 2.75f; return 7.5625f * k * k + .75f; }
					if (k < 2.5f / 2.75f) { k -= 2.25f / 2.75f; return 7.5625f * k * k + .9375f; }
					k -= 2.625f / 2.75f;
					return 7.5625f * k * k + .984375f;
				default: return k;
			}
		}
	}

	public class Tweener : Tween
	{
		readonly float _dur;
		readonly Func<Tweener, Action<float>> _startup;
		Action<float> _apply;
		float _last = -1;

		internal Tweener(object target, float duration, Func<Tweener, Action<float>> startup)
		{
			this.target = target;
			_dur = duration;
			_startup = startup;
		}

		internal override float Duration { get { return _dur; } }

		internal override void Goto(float t)
		{
			if (killed || (t < 0 && _apply == null)) return;
			if (_apply == null) _apply = _startup(this);
			float k = _dur > 0 ? Math.Min(Math.Max(t / _dur, 0f), 1f) : 1f;
			if (k == _last) return;
			_last = k;
			_apply(Eval(k));
			if (k >= 1) Fire();
		}
	}

	public class Sequence : Tween
	{
		readonly List<Tween> _items = new List<Tween>();
		readonly List<float> _at = new List<float>();
		float _dur;

		internal Sequence() { }

		internal override float Duration { get { return _dur; } }

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.Active.Remove(t);
			int i = _at.Count;
			while (i > 0 && _at[i - 1] > atPosition) i--;
			_items.Insert(i, t);
			_at.Insert(i, atPosition);
			_dur = Math.Max(_dur, atPosition + t.Duration);
			return this;
		}

		public Sequence Append(Tween t) { return Insert(_dur, t); }

		public Sequence AppendCallback(TweenCallback callback)
		{
			var t = new Tweener(null, 0, tw => k => { });
			t.onComplete = callback;
			return Insert(_dur, t);
		}

		internal override void Goto(float t)
		{
			for (int i = 0; i < _items.Count && !killed; i++) _items[i].Goto(t - _at[i]);
			if (t >= _dur) Fire();
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.curve = animCurve; return t; }
		/// <summary>
		/// Only DOLocalMoveY reads relative. DOMove, DOScale and DOLocalRotate ignore it, unlike
		/// the real library, where SetRelative applies to every shortcut.
		/// </summary>
		public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Add(new Tweener(target, duration, tw =>
			{
				Vector3 s = target.position;
				return k => target.position = s + (endValue - s) * k;
			}));
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return DOTween.Add(new Tweener(target, duration, tw =>
			{
				float s = target.localPosition.y, e = tw.relative ? s + endValue : endValue;
				return k =>
				{
					var p = target.localPosition;
					p.y = s + (e - s) * k;
					target.localPosition = p;
				};
			}));
		}

		// LocalAxisAdd: the given euler rotation is added on top of the starting local rotation.
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			return DOTween.Add(new Tweener(target, duration, tw =>
			{
				Quaternion s = target.localRotation;
				return k => target.localRotation = s * Quaternion.Euler(endValue * k);
			}));
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOTween.Add(new Tweener(target, duration, tw =>
			{
				Vector3 s = target.localScale, e = new Vector3(endValue, endValue, endValue);
				return k => target.localScale = s + (e - s) * k;
			}));
		}

		// Catmull-Rom curve from the current position through the given points, one equal share of time per segment.
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode)
		{
			return DOTween.Add(new Tweener(target, duration, tw =>
			{
				var p = new List<Vector3> { target.position };
				p.AddRange(path);
				int n = p.Count - 1;
				return k =>
				{
					if (n < 1) return;
					float f = Math.Min(Math.Max(k, 0f), 1f) * n;
					int i = Math.Min((int)f, n - 1);
					float u = f - i, u2 = u * u, u3 = u2 * u;
					Vector3 p0 = p[Math.Max(i - 1, 0)], p1 = p[i], p2 = p[i + 1], p3 = p[Math.Min(i + 2, n)];
					target.position = (p1 * 2f + (p2 - p0) * u + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * u2 + (p1 * 3f - p0 - p2 * 3f + p3) * u3) * 0.5f;
				};
			}));
		}
	}
}
