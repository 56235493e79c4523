/*
 * Records scale actions and turns them into keyframe animations of ScaleX and ScaleY on a
 * ScaleTransform inside the element's TransformGroup. Set appends discrete actions, To appends
 * continuous ones with optional easing, and each checks the time with CheckNewTime first.
 * GenerateStoryboard later reads the list in order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	public class ScaleStage : ActionStage
	{

		List<ScaleAction> _actions = new List<ScaleAction>();
		public ICollection<ScaleAction> Actions
		{
			get { return this._actions; }
		}

		public override Storyboard GenerateStoryboard(UIElement element)
		{
			Storyboard sb = new Storyboard();
			sb.AutoReverse = this.AutoReverse;
			sb.RepeatBehavior = this.RepeatBehavior;

			// Without a ScaleTransform in the render transform the empty storyboard is returned.
			int index = element.RenderTransformIndexOf<ScaleTransform>();
			if (index < 0)
				return sb;

			ScaleTransform targetValue = element.RenderTransformGetChild<ScaleTransform>(index);
			string childPath = string.Format("(UIElement.RenderTransform).(TransformGroup.Children)[{0}]", index);

			DoubleAnimationUsingKeyFrames scaleXAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(scaleXAnim, new PropertyPath(string.Format("{0}.(ScaleTransform.ScaleX)", childPath)));

			DoubleAnimationUsingKeyFrames scaleYAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(scaleYAnim, new PropertyPath(string.Format("{0}.(ScaleTransform.ScaleY)", childPath)));

			// Current ScaleX and ScaleY become the keyframes at time zero, so playback starts from
			// what is on screen.
			var scaleXInitKeyFrame = new DiscreteDoubleKeyFrame(targetValue.ScaleX, TimeSpan.Zero);
			var scaleYInitKeyFrame = new DiscreteDoubleKeyFrame(targetValue.ScaleY, TimeSpan.Zero);

			foreach (var action in this.Actions)
			{
				// Passing NaN for one axis leaves that axis without a keyframe from this action
				// while the other axis is still animated.
				if (double.IsNaN(action.ScaleX) == false)
				{
					var scaleXKeyFrame = action.GenerateDoubleKeyFrame(action.ScaleX);
					scaleXAnim.KeyFrames.Add(scaleXKeyFrame);
				}
				if (double.IsNaN(action.ScaleY) == false)
				{
					var scaleYKeyFrame = action.GenerateDoubleKeyFrame(action.ScaleY);
					scaleYAnim.KeyFrames.Add(scaleYKeyFrame);
				}

			}

			// Each axis is added as a child only if it received a keyframe; for example, giving
			// only ScaleY values yields a storyboard with one child.
			if (scaleXAnim.KeyFrames.Count > 0)
			{
				scaleXAnim.KeyFrames.Insert(0, scaleXInitKeyFrame);
				sb.Children.Add(scaleXAnim);
			}
			if (scaleYAnim.KeyFrames.Count > 0)
			{
				scaleYAnim.KeyFrames.Insert(0, scaleYInitKeyFrame);
				sb.Children.Add(scaleYAnim);
			}

			return sb;
		}

		public ScaleStage Set(double scaleX, double scaleY)
		{
			double lastTime = this.Actions.GetLastTime();
			// Reuses the last recorded time, placing the jump at the same moment as the previous
			// action.
			return this.Set(scaleX, scaleY, lastTime);
		}
		public ScaleStage Set(double scaleX, double scaleY, double time)
		{
			this.Actions.CheckNewTime(time);
			var action = new ScaleAction()
			{
				LinkMode = LinkModes.Discrete,
				Time = time.ToTime(),
				ScaleX = scaleX,
				ScaleY = scaleY
			};

			this.Actions.Add(action);
			return this;
		}

		public ScaleStage To(double scaleX, double scaleY)
		{
			// Defaults the time to 0.23 past the last recorded time, e.g. 1.0 becomes 1.23.
			double lastTime = 0.23 + this.Actions.GetLastTime();
			return this.To(scaleX, scaleY, lastTime, null);
		}
		public ScaleStage To(double scaleX, double scaleY, double time)
		{
			return this.To(scaleX, scaleY, time, null);
		}
		public ScaleStage To(double scaleX, double scaleY, double time, EasingFunctions easing, EasingMode easingMode)
		{
			var easingFunc = easing.ToEasingFunction();
			easingFunc.EasingMode = easingMode;

			return this.To(scaleX, scaleY, time, easingFunc);
		}
		public ScaleStage To(double scaleX, double scaleY, double time, EasingFunctionBase easing)
		{
			this.Actions.CheckNewTime(time);
			var action = new ScaleAction()
			{
				LinkMode = LinkModes.Continuous,
				Easing = easing,
				Time = time.ToTime(),
				ScaleX = scaleX,
				ScaleY = scaleY
			};

			this.Actions.Add(action);
			return this;
		}
	}
}
