// Stand-in for DOTween (DG.Tweening, DG.Tweening.Core): tweens, sequences, eases and shortcuts on the engine's frame clock.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only five eases exist in this stub, while DOTween's Ease enum has many more, such as the
	/// Sine, Elastic and Expo families.
	/// </summary>
	public enum Ease { Linear, InBack, OutQuad, InOutBack, OutBounce }
	/// <summary>
	/// DOTween also has LoopType.Incremental, which this stub lacks.
	/// </summary>
	public enum LoopType { Restart, Yoyo }
	public enum LogBehaviour { ErrorsOnly = 2 }

	// Thrown when a target is gone or a getter/setter fails: safe mode kills the whole tween silently.
	sealed class TweenKilled : Exception { }

	public abstract class Tween
	{
		internal UnityEngine.Object m_Target;
		internal float m_Delay, m_Duration;
		internal int m_Loops = 1;
		internal LoopType m_LoopType;
		internal Ease m_Ease;
		internal TweenCallback m_OnStart, m_OnComplete;
		internal bool m_Started, m_Completed, m_Killed, m_Nested;
		internal readonly int m_CreatedFrame;
		internal double m_Position;

		internal Tween(Ease ease)
		{
			m_Ease = ease;
			m_CreatedFrame = Time.frameCount;
			DOTween.s_Tweens.Add(this);
		}

		internal virtual double Duration { get { return m_Duration; } }
		internal double FullDuration { get { return m_Loops < 0 ? double.PositiveInfinity : m_Delay + Duration * m_Loops; } }

		internal abstract void Startup();
		internal abstract void Render(float progress);

		// Puts the tween at time t (its delay included): start after the delay, loops, end value and callbacks.
		internal void Goto(double t)
		{
			if (!ReferenceEquals(m_Target, null) && m_Target == null)
				throw new TweenKilled();
			if (t < m_Delay)
			{
				if (m_Started)
					Render(0);
				m_Completed = false;
				return;
			}
			if (!m_Started)
			{
				m_Started = true;
				Startup();
				Call(m_OnStart);
			}
			double d = Duration;
			double elapsed = t - m_Delay;
			bool done = m_Loops >= 0 && elapsed >= d * m_Loops - 1e-6;
			int loop = 0;
			double local = 0;
			if (done)
			{
				loop = Math.Max(m_Loops, 1) - 1;
				local = d;
			}
			else if (d > 0)
			{
				loop = (int)Math.Floor(elapsed / d);
				local = elapsed - loop * d;
			}
			float progress = d <= 0 ? 1 : (float)Math.Min(1, local / d);
			if (m_LoopType == LoopType.Yoyo && loop % 2 == 1)
				progress = 1 - progress;
			Render(progress);
			if (done && !m_Completed)
			{
				m_Completed = true;
				Call(m_OnComplete);
			}
			else if (!done)
				m_Completed = false;
		}

		internal float Eased(float progress)
		{
			return progress <= 0 ? 0 : progress >= 1 ? 1 : DOTween.Evaluate(m_Ease, progress);
		}

		static void Call(TweenCallback callback)
		{
			if (callback == null)
				return;
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Engine.LogException(e);
			}
		}
	}

	public abstract class Tweener : Tween
	{
		internal Tweener(Ease ease) : base(ease) { }
	}

	// A value moved from where it is when the tween starts; at(start, easedProgress) gives the value on the way.
	sealed class ValueTweener<T> : Tweener
	{
		readonly DOGetter<T> m_Getter;
		readonly DOSetter<T> m_Setter;
		readonly Func<T, float, T> m_At;
		T m_Start;

		internal ValueTweener(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, Func<T, float, T> at, float duration, Ease ease) : base(ease)
		{
			m_Target = target;
			m_Getter = getter;
			m_Setter = setter;
			m_At = at;
			m_Duration = duration;
		}

		internal override void Startup()
		{
			try
			{
				m_Start = m_Getter();
			}
			catch
			{
				throw new TweenKilled();
			}
		}

		internal override void Render(float progress)
		{
			T value = m_At(m_Start, Eased(progress));
			try
			{
				m_Setter(value);
			}
			catch
			{
				throw new TweenKilled();
			}
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<double, Tween>> m_Children = new List<KeyValuePair<double, Tween>>();
		double m_LastStart;

		internal Sequence() : base(Ease.Linear) { }

		internal override double Duration
		{
			get
			{
				double end = 0;
				foreach (var child in m_Children)
					end = Math.Max(end, child.Key + child.Value.FullDuration);
				return end;
			}
		}

		internal Sequence Add(Tween tween, bool join)
		{
			if (tween == null || tween.m_Nested || ReferenceEquals(tween, this))
				return this;
			tween.m_Nested = true;
			double start = join ? m_LastStart : Duration;
			m_LastStart = start;
			m_Children.Add(new KeyValuePair<double, Tween>(start, tween));
			return this;
		}

		internal override void Startup() { }

		internal override void Render(float progress)
		{
			double time = Eased(progress) * Duration;
			foreach (var child in m_Children)
				child.Value.Goto(time - child.Key);
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tween> s_Tweens = new List<Tween>();

		/// <summary>
		/// Init ignores all three arguments in this stub, while DOTween applies the recycling,
		/// safe-mode and logging settings; here a destroyed target or a failing getter or setter
		/// always kills the tween, whatever safe mode was asked for.
		/// </summary>
		public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }

		public static Sequence Sequence() { return new Sequence(); }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new ValueTweener<float>(getter.Target as UnityEngine.Object, getter, setter,
				(s, e) => e >= 1 ? endValue : s + (endValue - s) * e, duration, Ease.OutQuad);
		}

		// Called by Engine.Step: a tween made during a frame first moves on the next one.
		internal static void Tick(float deltaTime)
		{
			foreach (Tween tween in s_Tweens.ToArray())
			{
				if (tween.m_Killed || tween.m_Nested || tween.m_CreatedFrame >= Time.frameCount)
					continue;
				tween.m_Position += deltaTime;
				try
				{
					tween.Goto(tween.m_Position);
				}
				catch (TweenKilled)
				{
					tween.m_Killed = true;
				}
				if (tween.m_Completed && tween.m_Loops >= 0)
					tween.m_Killed = true;
			}
			s_Tweens.RemoveAll(t => t.m_Killed || t.m_Nested);
		}

		internal static void Clear() { s_Tweens.Clear(); }

		internal static float Evaluate(Ease ease, float t)
		{
			const float s = 1.70158f;
			switch (ease)
			{
				case Ease.InBack:
					return t * t * ((s + 1) * t - s);
				case Ease.OutQuad:
					return -t * (t - 2);
				case Ease.InOutBack:
					const float s2 = s * 1.525f;
					t *= 2;
					if (t < 1)
						return 0.5f * (t * t * ((s2 + 1) * t - s2));
					t -= 2;
					return 0.5f * (t * t * ((s2 + 1) * t + s2) + 2);
				case Ease.OutBounce:
					if (t < 1 / 2.75f)
						return 7.5625f * t * t;
					if (t < 2 / 2.75f)
					{
						t -= 1.5f / 2.75f;
						return 7.5625f * t * t + 0.75f;
					}
					if (t < 2.5f / 2.75f)
					{
						t -= 2.25f / 2.75f;
						return 7.5625f * t * t + 0.9375f;
					}
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
				default:
					return t;
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_Ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_Delay = delay; return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.m_OnStart = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_OnComplete = action; return t; }
		public static Sequence Append(this Sequence s, Tween t) { return s.Add(t, false); }
		public static Sequence Join(this Sequence s, Tween t) { return s.Add(t, true); }

		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.m_Loops = loops == 0 ? 1 : loops;
			t.m_LoopType = loopType;
			return t;
		}
	}

	static class Values
	{
		internal static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }
		internal static Vector3 Lerp(Vector3 a, Vector3 b, float e) { return a + (b - a) * e; }
		internal static Vector3 Snap(Vector3 v, bool snapping) { return new Vector3(Snap(v.x, snapping), Snap(v.y, snapping), Snap(v.z, snapping)); }

		internal static Tweener Float(UnityEngine.Object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration, bool snapping)
		{
			return new ValueTweener<float>(target, getter, setter, (s, e) => e >= 1 ? end : Snap(s + (end - s) * e, snapping), duration, Ease.OutQuad);
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return new ValueTweener<Vector3>(target, () => target.position, v => target.position = v,
				(s, e) => e >= 1 ? endValue : Values.Snap(Values.Lerp(s, endValue, e), snapping), duration, Ease.OutQuad);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v,
				(s, e) => e >= 1 ? endValue : Values.Lerp(s, endValue, e), duration, Ease.OutQuad);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return Values.Float(target, () => target.localScale.y,
				y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration, false);
		}

		// Shakes the scale around where it is, swinging less and less, and ends where it started.
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			return new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, (s, e) =>
			{
				if (e >= 1)
					return s;
				float swing = (float)Math.Sin(e * Math.Max(vibrato, 1) * Math.PI) * (1 - e);
				return s + punch * (swing < 0 ? swing * elasticity : swing);
			}, duration, Ease.OutQuad);
		}
	}

	public static class ShortcutExtensions46
	{
		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Values.Float(target, () => target.anchoredPosition.x,
				x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, snapping);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Values.Float(target, () => target.anchoredPosition.y,
				y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, snapping);
		}

		// Moves to endValue in numJumps parabolic hops jumpPower high.
		public static Sequence DOJumpAnchorPos(this RectTransform target, Vector2 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			int jumps = Math.Max(numJumps, 1);
			var jump = new ValueTweener<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, (s, e) =>
			{
				if (e >= 1)
					return endValue;
				float hop = e * jumps - (float)Math.Floor(e * jumps);
				float x = s.x + (endValue.x - s.x) * e;
				float y = s.y + (endValue.y - s.y) * e + jumpPower * 4 * hop * (1 - hop);
				return new Vector2(Values.Snap(x, snapping), Values.Snap(y, snapping));
			}, duration, Ease.Linear);
			return DOTween.Sequence().Append(jump);
		}
	}
}
