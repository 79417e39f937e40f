using System;

namespace BelbeVo.Components.Config
{
	/// <summary>
	/// Represents errors that occur while getting and setting config sections
	/// </summary>
	public class BeldeRixConfigException : Exception
	{
		/// <summary>
		/// section that errored when trying to get/set it
		/// </summary>
		public IBeldeRixConfigSection ConfigSection { get; }

		/// <summary>
		/// Wraps a failure raised inside a section so callers can tell which section failed.
		/// </summary>
		public BeldeRixConfigException(string message, Exception innerException, IBeldeRixConfigSection configSection) : base(message, innerException)
		{
			ConfigSection = configSection;
		}

		/// <summary>
		/// Used for validation errors that have no underlying exception, such as a root name
		/// mismatch.
		/// </summary>
		public BeldeRixConfigException(string message, IBeldeRixConfigSection configSection) : base(message)
		{
			ConfigSection = configSection;
		}
	}
}
