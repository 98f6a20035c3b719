using System;

namespace Oblatix.CyveTor.Shared
{
	/// <summary>
	/// A calendar day; as an int it is yyyyMMdd, so days compare in order.
	/// </summary>
	public struct Date
	{
		private readonly int _value;

		public Date(DateTime dateTime)
		{
			_value = dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day;
		}

		public static explicit operator int(Date date)
		{
			return date._value;
		}
	}
}
