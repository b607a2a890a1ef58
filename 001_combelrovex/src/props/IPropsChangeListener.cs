namespace com.belrovex.props
{
	/// <summary>Interface for listening for changes to props object</summary>
	public interface IPropsChangeListener
	{
		/// <summary>Called after one or more props have changed. Calls to the props
		/// object made in respones to this may or may not reflect the changes already;
		/// the array contains the only way to determine what changed.</summary>
		/// <param name="props">Props which changed</param>
		/// <param name="changedKeys">Set of keys that changed</param>
		void propsChanged(Props props, string[] changedKeys);
	} //end interface
} //end package
