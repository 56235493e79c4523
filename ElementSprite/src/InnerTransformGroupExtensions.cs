/*
 * Finds the first child of a TransformGroup that is a T, either by position (returning -1 when
 * none is found) or as the instance itself (returning null when none is found).
 */
using System.Windows.Media;

namespace ElementSprite
{
	internal static class InnerTransformGroupExtensions
	{
		public static int IndexOf<T>(this TransformGroup group) where T : Transform
		{
			var index = 0;
			foreach (var child in group.Children)
			{
				if (child is T) return index;
				++index;
			}
			return -1;
		}

		public static T GetTransform<T>(this TransformGroup group) where T : Transform
		{
			foreach (var child in group.Children)
			{
				if (child is T) return child as T;
			}
			return null;
		}
	}
}
