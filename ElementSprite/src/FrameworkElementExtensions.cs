using System.Windows;

namespace ElementSprite
{
	/// <summary>
	/// Defines methods that can be used to get, or remove the values of attached sprite to framework element
	/// </summary>
	public static class FrameworkElementExtensions
	{
		public static readonly DependencyProperty SpriteProperty = DependencyProperty.RegisterAttached("Sprite", typeof(Sprite), typeof(FrameworkElementExtensions));
		public static Sprite GetSprite(DependencyObject dObj) { return dObj.GetValue(SpriteProperty) as Sprite; }
		public static void SetSprite(DependencyObject dObj, Sprite sprite) { dObj.SetValue(SpriteProperty, sprite); }
		/// <summary>
		/// Returns the sprite attached to the element, creating and attaching one on first use, so
		/// each element has exactly one sprite.
		/// </summary>
		public static Sprite Sprite(this FrameworkElement element)
		{
			var sprite = GetSprite(element);
			if (sprite == null)
			{
				sprite = new Sprite(element);
				SetSprite(element, sprite);
			}
			return sprite;
		}
	}
}
