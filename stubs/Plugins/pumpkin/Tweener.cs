// Stand-in for the Flash display-list renderer (uniSWF): the tweener. A tween waits its
// delay, moves alpha linearly to its target over its time, calls OnComplete once and is
// removed. Tweens are advanced each frame by TweenerRunner, a behaviour made on first use.
using System;
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;

namespace pumpkin.tweener
{
	public class Tween
	{
		internal DisplayObject target;
		internal bool hasAlpha;
		internal float endAlpha;
		internal float startAlpha;
		internal float delay;
		internal float time;
		internal float elapsed;
		internal bool moving;
		private Action complete;

		public Tween OnComplete(Action action)
		{
			complete = action;
			return this;
		}

		/* true when the tween has finished */
		internal bool step(float seconds)
		{
			elapsed += seconds;
			if (elapsed < delay)
			{
				return false;
			}
			if (!moving)
			{
				moving = true;
				startAlpha = target.alpha;
			}
			float progress = time <= 0 ? 1 : (elapsed - delay) / time;
			if (progress >= 1)
			{
				if (hasAlpha)
				{
					target.alpha = endAlpha;
				}
				return true;
			}
			if (hasAlpha)
			{
				target.alpha = startAlpha + (endAlpha - startAlpha) * progress;
			}
			return false;
		}

		internal void finish()
		{
			if (complete != null)
			{
				complete();
			}
		}
	}

	public static class Tweener
	{
		/* every transition moves linearly here */
		public enum TransitionType
		{
			linear,
			easeInSine,
			easeOutSine,
			easeInOutSine
		}

		private static List<Tween> tweens = new List<Tween>();

		public static Tween addTween(DisplayObject target, Hashtable props)
		{
			Tween tween = new Tween();
			tween.target = target;
			if (props.ContainsKey("alpha"))
			{
				tween.hasAlpha = true;
				tween.endAlpha = Convert.ToSingle(props["alpha"]);
			}
			if (props.ContainsKey("delay"))
			{
				tween.delay = Convert.ToSingle(props["delay"]);
			}
			if (props.ContainsKey("time"))
			{
				tween.time = Convert.ToSingle(props["time"]);
			}
			tweens.Add(tween);
			if (UnityEngine.Object.FindObjectOfType<TweenerRunner>() == null)
			{
				new UnityEngine.GameObject("TweenerRunner").AddComponent<TweenerRunner>();
			}
			return tween;
		}

		public static void removeTweens(DisplayObject target)
		{
			tweens.RemoveAll(t => t.target == target);
		}

		/* steps every tween; a tween added or removed by an OnComplete is left for the next step */
		public static void advance(float seconds)
		{
			foreach (Tween tween in new List<Tween>(tweens))
			{
				if (tweens.Contains(tween) && tween.step(seconds))
				{
					tweens.Remove(tween);
					tween.finish();
				}
			}
		}
	}

	public class TweenerRunner : UnityEngine.MonoBehaviour
	{
		void Update()
		{
			Tweener.advance(UnityEngine.Time.deltaTime);
		}
	}
}
