namespace Velletra.Base.Settings
{
	/// <summary>
	/// A setting is a concept of a value a user can change, or a setting of a dependent system.
	/// </summary>
	/// <typeparam name="T">The underlying type of the setting value</typeparam>
	public interface ISetting<T> : IReadonlySetting<T>
	{
		/// <summary>
		/// Adds a setter; implementations in this library raise ChangedEvent only when the value
		/// really changes.
		/// </summary>
		T Value { get; set;  }
	}

	/// <summary>
	/// An IReadonlySetting changes values based on user actions elsewhere in the application,
	/// and notifies of its changes via ChangedEvent. But the user cannot directly change the
	/// value of an IReadonlySetting--it depends on something else in the application other than
	/// the UI.
	/// </summary>
	/// <typeparam name="T">The underlying type of the setting value</typeparam>
	public interface IReadonlySetting<T>
	{
		event SettingChangeEvent<T> ChangedEvent;

		T Value { get; }

		/// <summary>
		/// A label for the setting. This is used due to javascripts inability to
		/// differentiate based on reference, and the existence of value types in C#
		/// </summary>
		string Identifier { get; }
	}
	
	/// <summary>
	/// Handlers receive the new value first and the old value second.
	/// </summary>
	public delegate void SettingChangeEvent<T>(T newvalue, T oldvalue);
}
