using System;

namespace library.util
{
	/* easing equations: t time, b start value, c change, d duration */
	public class Equations
	{
		public static double easeOutSine(double t, double b, double c, double d)
		{
			return c * Math.Sin(t / d * (Math.PI / 2)) + b;
		}
	}
}
