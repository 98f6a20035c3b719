/*
 * A replaceable source of the current local time, read through DateTimeNow.
 */
using System;

namespace Oblatix.CyveTor.Shared
{
	public static class Clock
	{
		public static Func<DateTime> DateTimeNow = () => DateTime.Now;
	}
}
