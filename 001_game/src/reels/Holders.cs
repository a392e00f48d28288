namespace game.reels
{
	/**
	 * a value for World.applyParameters, applied like the plain value it holds
	 */
	public abstract class Holder
	{
		public abstract object get();
	}

	public class i<T> : Holder
	{
		private T value;

		public i(T value)
		{
			this.value = value;
		}

		public override object get()
		{
			return value;
		}
	}

	public class o<T> : Holder
	{
		private T value;

		public o(T value)
		{
			this.value = value;
		}

		public override object get()
		{
			return value;
		}
	}

	public class p<T> : Holder
	{
		private T value;

		public p(T value)
		{
			this.value = value;
		}

		public override object get()
		{
			return value;
		}
	}

	public class q<T> : Holder
	{
		private T value;

		public q(T value)
		{
			this.value = value;
		}

		public override object get()
		{
			return value;
		}
	}

	public class j<T> : Holder
	{
		private T value;

		public j(T value)
		{
			this.value = value;
		}

		public override object get()
		{
			return value;
		}
	}
}
