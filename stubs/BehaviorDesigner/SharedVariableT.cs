// Replacement for the Behavior Designer runtime (called members only): the typed base of shared variables.
namespace BehaviorDesigner.Runtime
{
	public abstract class SharedVariable<T> : SharedVariable
	{
		protected T mValue;

		public T Value
		{
			get { return mValue; }
			set { mValue = value; }
		}

		public override object GetValue()
		{
			return mValue;
		}

		/// <summary>The value must be a T (a boxed T for value types), else the cast throws.</summary>
		public override void SetValue(object value)
		{
			mValue = (T)value;
		}
	}
}
