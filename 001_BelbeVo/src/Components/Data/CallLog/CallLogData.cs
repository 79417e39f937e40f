/*
 * Holds one call log entry: the number, when the call happened, how long it lasted, its kind, and
 * the cached name and number-type values.
 */
using System;
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Data.CallLog
{
	public class CallLogData
	{
		public long Id { get; set; }
		public string Number { get; set; }
		public DateTime DateTime { get; set; }
		public long Duration { get; set; }
		public CallLogType Type { get; set; }
		public string CachedName { get; set; }
		public PhoneNumberType CachedNumberType { get; set; }
		public string CachedNumberLabel { get; set; }
	}
}
