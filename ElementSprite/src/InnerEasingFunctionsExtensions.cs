/*
 * Maps each EasingFunctions value to a new WPF easing object with default settings, creating a
 * fresh instance on every call.
 */
using System.Windows.Media.Animation;

namespace ElementSprite
{
	internal static class InnerEasingFunctionsExtensions
	{
		public static EasingFunctionBase ToEasingFunction(this EasingFunctions easing)
		{
			switch (easing)
			{
				case EasingFunctions.Back: return new BackEase();
				case EasingFunctions.Bounce: return new BounceEase();
				case EasingFunctions.Circle: return new CircleEase();
				case EasingFunctions.Cubic: return new CubicEase();
				case EasingFunctions.Elastic: return new ElasticEase();
				case EasingFunctions.Quadratic: return new QuadraticEase();
				case EasingFunctions.Quartic: return new QuarticEase();
				case EasingFunctions.Quintic: return new QuinticEase();
				case EasingFunctions.Sine: return new SineEase();
			}
			// Any value not matched above falls back to PowerEase with Power 1, which is plain
			// linear interpolation.
			return new PowerEase { Power = 1 };
		}
	}
}
