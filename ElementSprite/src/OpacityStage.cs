/*
 * Records opacity actions in call order and turns them into a single keyframe animation of
 * UIElement.Opacity. Set adds a discrete jump and To adds a continuous change with optional
 * easing; both call CheckNewTime before appending and return the stage for chaining.
 * GenerateStoryboard later reads the actions in list order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	public class OpacityStage : ActionStage
	{
		List<OpacityAction> _actions = new List<OpacityAction>();
		public ICollection<OpacityAction> Actions
		{
			get { return this._actions; }
		}

		public override Storyboard GenerateStoryboard(UIElement element)
		{
			Storyboard sb = new Storyboard();
			sb.AutoReverse = this.AutoReverse;
			sb.RepeatBehavior = this.RepeatBehavior;

			DoubleAnimationUsingKeyFrames targetOpacityAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(targetOpacityAnim, new PropertyPath("(UIElement.Opacity)"));

			// Holds the element's opacity at generation time, so playback starts from the current
			// value; it is only used when at least one action has a real value.
			var initKeyFrame = new DiscreteDoubleKeyFrame(element.Opacity, TimeSpan.Zero);

			foreach (var action in this.Actions)
			{
				// A NaN opacity means the action adds no keyframe.
				if (double.IsNaN(action.Opacity) == false)
				{
					var opacityKeyFrame = action.GenerateDoubleKeyFrame(action.Opacity);
					targetOpacityAnim.KeyFrames.Add(opacityKeyFrame);
				}

			}
			// With no keyframes the storyboard is returned empty, without the animation child.
			if (targetOpacityAnim.KeyFrames.Count == 0)
				return sb;

			targetOpacityAnim.KeyFrames.Insert(0,initKeyFrame);
			sb.Children.Add(targetOpacityAnim);

			return sb;

		}

		public OpacityStage Set(double opacity)
		{
			// Uses the last recorded time unchanged, so the jump lands at the same time as the
			// previous action.
			double lastTime = this.Actions.GetLastTime();
			return this.Set(opacity, lastTime);
		}
		public OpacityStage Set(double opacity, double time)
		{
			this.Actions.CheckNewTime(time);
			var action = new OpacityAction()
			{
				Opacity = opacity,
				Time = time.ToTime(),
				LinkMode = LinkModes.Discrete,
			};
			this.Actions.Add(action);
			return this;
		}

		public OpacityStage To(double opacity)
		{
			// Adds 0.23 to the last recorded time: after an action at 1.0, this one gets 1.23.
			double lastTime = 0.23 + this.Actions.GetLastTime();
			return this.To(opacity, lastTime, null);
		}

		public OpacityStage To(double opacity, double time)
		{
			return this.To(opacity, time, null);
		}
		
		public OpacityStage To(double opacity, double time, EasingFunctions easing, EasingMode easingMode)
		{
			var easingFunc = easing.ToEasingFunction();
			easingFunc.EasingMode = easingMode;

			return this.To(opacity, time, easingFunc);
		}

		public OpacityStage To(double opacity, double time, EasingFunctionBase easing)
		{
			this.Actions.CheckNewTime(time);
			var action = new OpacityAction()
			{
				Opacity = opacity,
				Time = time.ToTime(),
				LinkMode = LinkModes.Continuous,
				Easing = easing
			};
			this.Actions.Add(action);
			return this;
		}
	}
}
