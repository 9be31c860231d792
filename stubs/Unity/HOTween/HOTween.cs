// Stand-in for the HOTween tween library (Holoville.HOTween, .Core, .Plugins), written from the game's calls:
// tweens of named fields and properties, advanced each frame by the engine's FrameUpdate hook and dropped on an engine reset.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

namespace Holoville.HOTween
{
	public enum EaseType { Linear, EaseOutCirc, EaseInCubic, AnimationCurve }

	public enum LoopType { Restart, Yoyo, None }

	public static class HOTween
	{
		internal static readonly List<ABSTweenComponent> Running = new List<ABSTweenComponent>();

		static HOTween()
		{
			Engine.FrameUpdate += Update;
			Engine.Resetting += Running.Clear;
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			var t = new Tweener(target, duration, parms);
			if (!parms._paused) t.Play();
			return t;
		}

		public static int Kill()
		{
			var all = Running.ToArray();
			foreach (var t in all) t.Kill();
			return all.Length;
		}

		internal static void Add(ABSTweenComponent t) { Running.Add(t); }

		static void Update(float dt)
		{
			foreach (var t in Running.ToArray()) t.Step(dt);
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> _props = new List<KeyValuePair<string, object>>();
		/// <summary>
		/// With no Ease call this stays Linear, the enum's first member, whereas real HOTween
		/// defaults to EaseOutQuad.
		/// </summary>
		internal EaseType _ease;
		internal AnimationCurve _curve;
		internal Action _onUpdate, _onComplete;
		internal bool _autoKill = true, _paused;

		public TweenParms Prop(string name, object endValue) { _props.Add(new KeyValuePair<string, object>(name, endValue)); return this; }
		public TweenParms Ease(EaseType ease) { _ease = ease; return this; }
		public TweenParms Ease(AnimationCurve curve) { _ease = EaseType.AnimationCurve; _curve = curve; return this; }
		public TweenParms OnUpdate(Action callback) { _onUpdate = callback; return this; }
		public TweenParms OnComplete(Action callback) { _onComplete = callback; return this; }
		public TweenParms AutoKill(bool active) { _autoKill = active; return this; }
		public TweenParms Pause() { _paused = true; return this; }

		internal float Eval(float k)
		{
			switch (_ease)
			{
				case EaseType.EaseOutCirc: return (float)Math.Sqrt(1 - (k - 1) * (k - 1));
				case EaseType.EaseInCubic: return k * k * k;
				case EaseType.AnimationCurve: return _curve != null ? _curve.Evaluate(k) : k;
				default: return k;
			}
		}
	}

	public class Tweener : ABSTweenComponent
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		readonly float _dur;
		readonly TweenParms _p;
		object _target;
		Member[] _members;
		float _last = -1;
		bool _done;

		class Member { public FieldInfo F; public PropertyInfo P; public object From, To; public bool OnlyY; }

		internal Tweener(object target, float duration, TweenParms parms)
		{
			_target = target;
			_dur = duration;
			_p = parms;
			autoKillOnComplete = parms._autoKill;
			HOTween.Add(this);
		}

		public object target { get { return _target; } }

		public override float duration { get { return _dur; } }

		public override void Kill()
		{
			base.Kill();
			_target = null;
		}

		internal override void Render(float t, bool backward)
		{
			if (_killed || (t < 0 && _members == null)) return;
			if (_target is UnityEngine.Object && (UnityEngine.Object)_target == null) { Kill(); return; }
			if (_members == null) Capture();
			float k = _dur > 0 ? Math.Min(Math.Max(t / _dur, 0f), 1f) : 1f;
			if (k == _last) return;
			_last = k;
			Apply(_p.Eval(k));
			if (_p._onUpdate != null) _p._onUpdate();
			if (!_done && !_killed && (backward ? k <= 0 : k >= 1))
			{
				_done = true;
				if (_p._onComplete != null) _p._onComplete();
			}
		}

		internal override void Reset(bool restore)
		{
			_last = -1;
			_done = false;
			if (restore && _members != null && !_killed) Apply(0f);
		}

		void Capture()
		{
			var list = new List<Member>();
			foreach (var kv in _p._props)
			{
				var m = new Member();
				for (var type = _target == null ? null : _target.GetType(); type != null && m.F == null && m.P == null; type = type.BaseType)
				{
					m.F = type.GetField(kv.Key, Flags);
					if (m.F == null) m.P = type.GetProperty(kv.Key, Flags);
				}
				if (m.F == null && m.P == null) continue;
				m.From = Get(m);
				var plug = kv.Value as PlugVector3Y;
				if (plug != null)
				{
					m.OnlyY = true;
					m.From = ((Vector3)m.From).y;
					m.To = plug._relative ? (float)m.From + plug._value : plug._value;
				}
				else
				{
					var type = m.F != null ? m.F.FieldType : m.P.PropertyType;
					m.To = type == typeof(float) ? Convert.ToSingle(kv.Value) : type == typeof(int) ? Convert.ToInt32(kv.Value) : kv.Value;
				}
				list.Add(m);
			}
			_members = list.ToArray();
		}

		object Get(Member m) { return m.F != null ? m.F.GetValue(_target) : m.P.GetValue(_target, null); }

		void Apply(float k)
		{
			foreach (var m in _members)
			{
				object v = Lerp(m.From, m.To, k);
				if (m.OnlyY)
				{
					var p = (Vector3)Get(m);
					p.y = (float)v;
					v = p;
				}
				if (m.F != null) m.F.SetValue(_target, v); else m.P.SetValue(_target, v, null);
			}
		}

		static object Lerp(object a, object b, float k)
		{
			if (a is float) return (float)a + ((float)b - (float)a) * k;
			if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * (double)k);
			if (a is Vector3)
			{
				Vector3 s = (Vector3)a, e = (Vector3)b;
				return new Vector3(s.x + (e.x - s.x) * k, s.y + (e.y - s.y) * k, s.z + (e.z - s.z) * k);
			}
			if (a is Vector2)
			{
				Vector2 s = (Vector2)a, e = (Vector2)b;
				return new Vector2(s.x + (e.x - s.x) * k, s.y + (e.y - s.y) * k);
			}
			if (a is Color)
			{
				Color s = (Color)a, e = (Color)b;
				return new Color(s.r + (e.r - s.r) * k, s.g + (e.g - s.g) * k, s.b + (e.b - s.b) * k, s.a + (e.a - s.a) * k);
			}
			if (a is Quaternion)
			{
				Quaternion s = (Quaternion)a, e = (Quaternion)b;
				float sign = s.x * e.x + s.y * e.y + s.z * e.z + s.w * e.w < 0 ? -1 : 1;
				float x = s.x + (sign * e.x - s.x) * k, y = s.y + (sign * e.y - s.y) * k, z = s.z + (sign * e.z - s.z) * k, w = s.w + (sign * e.w - s.w) * k;
				float n = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
				return new Quaternion(x / n, y / n, z / n, w / n);
			}
			return k < 1 ? a : b;
		}
	}

	public class Sequence : ABSTweenComponent
	{
		readonly List<Tweener> _items = new List<Tweener>();
		readonly List<float> _at = new List<float>();
		float _dur;

		public Sequence() { HOTween.Add(this); }

		public override float duration { get { return _dur; } }

		public float Insert(float time, Tweener tween)
		{
			HOTween.Running.Remove(tween);
			int i = _at.Count;
			while (i > 0 && _at[i - 1] > time) i--;
			_items.Insert(i, tween);
			_at.Insert(i, time);
			_dur = Math.Max(_dur, time + tween.duration);
			return _dur;
		}

		public float Append(Tweener tween) { return Insert(_dur, tween); }

		public override void Kill()
		{
			base.Kill();
			foreach (var t in _items) t.Kill();
		}

		internal override void Render(float t, bool backward)
		{
			int gen = _gen;
			for (int n = 0; n < _items.Count && gen == _gen; n++)
			{
				int i = backward ? _items.Count - 1 - n : n;
				_items[i].Render(t - _at[i], backward);
			}
		}

		internal override void Reset(bool restore)
		{
			for (int i = _items.Count - 1; i >= 0; i--) _items[i].Reset(restore);
		}
	}
}

namespace Holoville.HOTween.Core
{
	public abstract class ABSTweenComponent
	{
		public int loops = 1;
		public LoopType loopType;
		public bool autoKillOnComplete = true;
		public float timeScale = 1;
		internal bool _killed;
		internal int _gen;
		float _pos;
		int _loopsDone;
		bool _paused = true, _complete;

		public bool isComplete { get { return _complete; } }
		public bool isPaused { get { return _paused; } }
		public abstract float duration { get; }

		internal abstract void Render(float t, bool backward);
		internal abstract void Reset(bool restore);

		public void Play() { if (!_killed && !_complete) _paused = false; }

		public void Pause() { _paused = true; }

		public void Rewind()
		{
			if (_killed) return;
			_gen++;
			_pos = 0;
			_loopsDone = 0;
			_complete = false;
			_paused = true;
			Reset(true);
		}

		public void Restart()
		{
			Rewind();
			Play();
		}

		public void Complete()
		{
			if (_killed || _complete) return;
			int gen = ++_gen;
			_complete = true;
			_pos = duration;
			Render(_pos, false);
			if (gen == _gen && autoKillOnComplete) Kill();
		}

		public virtual void Kill()
		{
			_killed = true;
			_gen++;
			HOTween.Running.Remove(this);
		}

		// One frame of a top-level tween or sequence; nested tweens are rendered by their sequence.
		internal void Step(float dt)
		{
			if (_paused || _complete || _killed) return;
			int gen = _gen;
			float d = duration;
			bool back = loopType == LoopType.Yoyo && _loopsDone % 2 == 1;
			_pos += dt * timeScale;
			if (_pos < d)
			{
				Render(back ? d - _pos : _pos, back);
				return;
			}
			bool last = loops >= 0 && _loopsDone + 1 >= loops;
			if (last) _complete = true;
			Render(back ? 0 : d, back);
			if (gen != _gen) return;
			if (last)
			{
				_pos = d;
				if (autoKillOnComplete) Kill();
				return;
			}
			_loopsDone++;
			_pos = d > 0 ? (_pos - d) % d : 0;
			Reset(false);
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	public class PlugVector3Y
	{
		internal readonly float _value;
		internal readonly bool _relative;

		public PlugVector3Y(float endVal, bool isRelative) { _value = endVal; _relative = isRelative; }
	}
}
