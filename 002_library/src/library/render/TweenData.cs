/*
 * Holds the settings for one tween of a GameObject: the object, the start and target positions,
 * speed, delay, an update-speed value and an optional completion callback. It only stores these
 * values and runs no tween logic itself.
 */
using UnityEngine;

namespace library.render
{
	public class TweenData
	{
		public delegate void tweenCompleteCallback();
		
		tweenCompleteCallback callback;
		
		Vector3 from;
		Vector3 to;
		float speed;
		GameObject gameObjectHandle;
		
		float tweenUpdateSpeed;
		float delay;

		/// <summary>
		/// The start position is not set here, so it stays Vector3.zero until From is assigned.
		/// TweenSpeed starts at 0.
		/// </summary>
		public TweenData(GameObject objHandle, Vector3 to, float speed = 1f, float delay = 0f, tweenCompleteCallback completeCallback = null)
		{
			gameObjectHandle = objHandle;
			this.to = to;
			this.speed = speed;
			tweenUpdateSpeed = 0f;
			this.delay = delay;
			if (completeCallback != null) {
				callback = completeCallback;
			}
		}

		public tweenCompleteCallback Callback
		{
			get{ return callback; }
			set{ callback = value; }
		}
		
		public Vector3 From
		{
			get
			{
				return from;
			}
			set
			{
				from = value;
			}
		}
		
		public Vector3 To
		{
			get
			{
				return to;
			}
			set
			{
				to = value;
			}
		}
		
		public float Speed
		{
			get
			{
				return speed;
			}
			set
			{
				speed = value;
			}
		}
		
		public float Delay
		{
			get
			{
				return delay;
			}
			set
			{
				delay = value;
			}
		}
		
		/// <summary>
		/// Has no setter, so the tweened object is fixed once the instance is built.
		/// </summary>
		public GameObject Handle
		{
			get
			{
				return gameObjectHandle;
			}
		}
		
		public float TweenSpeed
		{
			get
			{
				return tweenUpdateSpeed;
			}
			set{ tweenUpdateSpeed = value; }
		}
	}
}
