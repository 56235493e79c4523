/*
 * Base for stages that build a Storyboard animating a given element.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	public abstract class ActionStage : Stage
	{
		public abstract Storyboard GenerateStoryboard(UIElement element);
	}
}
