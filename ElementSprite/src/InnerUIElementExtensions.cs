/*
 * Looks up typed children of an element's RenderTransform, which only works when that transform is
 * a TransformGroup; a lone transform set directly is never searched. The stage executors call
 * RenderTransformIndexOf first and pass its non-negative result to RenderTransformGetChild.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ElementSprite
{
	internal static class InnerUIElementExtensions
	{
		public static Int32 RenderTransformIndexOf<T>(this UIElement element) where T : Transform
		{
			var group = element.RenderTransform as TransformGroup;
			if (group == null) return -1;
			return group.IndexOf<T>();
		}

		public static T RenderTransformGetChild<T>(this UIElement element, Int32 index) where T : Transform
		{
			var group = element.RenderTransform as TransformGroup;
			// Unlike the other lookups, this one throws instead of returning a sentinel; a child
			// of another type at the index yields null.
			if (group == null) throw InnerUIElementExceptions.CreateTransformIndexOutOfRange();
			return group.Children[index] as T;
		}

		public static T RenderTransformGetChild<T>(this UIElement element) where T : Transform
		{
			var group = element.RenderTransform as TransformGroup;
			if (group == null) return null;
			return group.GetTransform<T>();
		}
	}
}
