/*
 * Converts a number of seconds to a TimeSpan; for example, 1.5 gives one and a half seconds.
 */
using System;

namespace ElementSprite
{
	internal static class InnerDoubleExtensions
	{
		public static TimeSpan ToTime(this Double time)
		{
			return TimeSpan.FromSeconds(time);
		}
	}
}
