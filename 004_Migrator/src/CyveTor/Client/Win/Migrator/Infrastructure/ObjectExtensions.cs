using System;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
	public static class ObjectExtensions
	{
		/// <summary>
		/// For a struct, update receives a copy, and its changes are not in the returned value.
		/// </summary>
		public static T Update<T>(this T value, Action<T> update)
		{
			update(value);
			return value;
		}
	}
}
