/*
 * Wraps one value of any type behind the untyped get, so values of different types can be held and
 * read alike; i, o, p, q and j only pass their value on to Holder<T> and differ from it only as
 * types.
 */
namespace game.reels
{
	/**
	 * a value for World.applyParameters, applied like the plain value it holds
	 */
	public abstract class Holder
	{
		public abstract object get();
	}

	public class Holder<T> : Holder
	{
		private T value;

		public Holder(T value)
		{
			this.value = value;
		}

		public override object get()
		{
			return value;
		}
	}

	public class i<T> : Holder<T>
	{
		public i(T value) : base(value)
		{
		}
	}

	public class o<T> : Holder<T>
	{
		public o(T value) : base(value)
		{
		}
	}

	public class p<T> : Holder<T>
	{
		public p(T value) : base(value)
		{
		}
	}

	public class q<T> : Holder<T>
	{
		public q(T value) : base(value)
		{
		}
	}

	public class j<T> : Holder<T>
	{
		public j(T value) : base(value)
		{
		}
	}
}
