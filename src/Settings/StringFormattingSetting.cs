/*
 * A read-only string setting that inserts the wrapped value into a format string. The text is
 * computed on every read. Changes are forwarded, formatted, only while this setting has
 * subscribers.
 */
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
	public class StringFormattingSetting<T> : IReadonlySetting<string>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		private event SettingChangeEvent<string> internalChangedEvent;

		IReadonlySetting<T> wrappedSetting;
		readonly string formatString;

		public StringFormattingSetting(IReadonlySetting<T> setting, string formatString)
		{
			wrappedSetting = setting;
			this.formatString = formatString;
		}

		public event SettingChangeEvent<string> ChangedEvent
		{
			add
			{
				internalChangedEvent += value;
				if (internalHooked.Set())
				{
					wrappedSetting.ChangedEvent += WrappedSettingOnChangedEvent;
				}
			}

			remove
			{
				internalChangedEvent -= value;

				if (internalHooked.Unset())
				{
					wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;
				}
			}
		}

		/// <summary>
		/// A null value is inserted as an empty string. For example, format "Speed: {0}" with 5
		/// gives "Speed: 5", and with null gives "Speed: ".
		/// </summary>
		public string Value => string.Format(formatString, wrappedSetting.Value?.ToString() ?? "");
		public string Identifier { get; set; }

		/// <summary>
		/// No equality check is made: an event is raised even when the old and new strings format
		/// the same.
		/// </summary>
		private void WrappedSettingOnChangedEvent(T newValue, T oldval) =>
			internalChangedEvent?.Invoke($"{string.Format(formatString, newValue?.ToString() ?? "")}", $"{string.Format(formatString, oldval?.ToString() ?? "")}");
	}
}
