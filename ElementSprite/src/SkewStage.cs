/*
 * Records skew actions and turns them into keyframe animations of AngleX and AngleY on a
 * SkewTransform inside the element's TransformGroup. Set adds discrete actions and To adds
 * continuous ones, optionally eased; both return the stage so calls can be chained.
 * GenerateStoryboard later converts the actions in list order, one child animation per axis that
 * received a value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	public class SkewStage : ActionStage
	{

		List<SkewAction> _actions = new List<SkewAction>();
		public ICollection<SkewAction> Actions
		{
			get { return this._actions; }
		}

		public override Storyboard GenerateStoryboard(UIElement element)
		{
			Storyboard sb = new Storyboard();
			sb.AutoReverse = this.AutoReverse;
			sb.RepeatBehavior = this.RepeatBehavior;

			// If the render transform holds no SkewTransform, the storyboard comes back with no
			// children.
			int index = element.RenderTransformIndexOf<SkewTransform>();
			if (index < 0)
				return sb;

			SkewTransform targetValue = element.RenderTransformGetChild<SkewTransform>(index);
			// The index found above selects the child, e.g. index 1 gives
			// (UIElement.RenderTransform).(TransformGroup.Children)[1].
			string childPath = string.Format("(UIElement.RenderTransform).(TransformGroup.Children)[{0}]", index);

			DoubleAnimationUsingKeyFrames angleXAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(angleXAnim, new PropertyPath(string.Format("{0}.(SkewTransform.AngleX)", childPath)));

			DoubleAnimationUsingKeyFrames angleYAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(angleYAnim, new PropertyPath(string.Format("{0}.(SkewTransform.AngleY)", childPath)));

			// Starting keyframes hold the transform's current angles and are only used for axes
			// that get at least one action keyframe.
			var angleXInitKeyFrame = new DiscreteDoubleKeyFrame(targetValue.AngleX, TimeSpan.Zero);
			var angleYInitKeyFrame = new DiscreteDoubleKeyFrame(targetValue.AngleY, TimeSpan.Zero);

			foreach (var action in this.Actions)
			{
				// NaN on an axis means this action adds nothing to that axis.
				if (double.IsNaN(action.AngleX) == false)
				{
					var angleXKeyFrame = action.GenerateDoubleKeyFrame(action.AngleX);
					angleXAnim.KeyFrames.Add(angleXKeyFrame);
				}
				if (double.IsNaN(action.AngleY) == false)
				{
					var angleYKeyFrame = action.GenerateDoubleKeyFrame(action.AngleY);
					angleYAnim.KeyFrames.Add(angleYKeyFrame);
				}

			}

			if (angleXAnim.KeyFrames.Count > 0)
			{
				angleXAnim.KeyFrames.Insert(0, angleXInitKeyFrame);
				sb.Children.Add(angleXAnim);
			}
			if (angleYAnim.KeyFrames.Count > 0)
			{
				angleYAnim.KeyFrames.Insert(0, angleYInitKeyFrame);
				sb.Children.Add(angleYAnim);
			}

			return sb;
		}

		public SkewStage Set(double angleX, double angleY)
		{
			double lastTime = this.Actions.GetLastTime();
			return this.Set(angleX, angleY, lastTime);
		}
		public SkewStage Set(double angleX, double angleY, double time)
		{
			// CheckNewTime sees the time before the action is appended to the list.
			this.Actions.CheckNewTime(time);
			var action = new SkewAction()
			{
				LinkMode = LinkModes.Discrete,
				Time = time.ToTime(),
				AngleX = angleX,
				AngleY = angleY
			};

			this.Actions.Add(action);
			return this;
		}

		public SkewStage To(double angleX, double angleY)
		{
			// The default time is 0.23 after the last recorded one, e.g. 2.0 becomes 2.23.
			double lastTime = 0.23 + this.Actions.GetLastTime();
			return this.To(angleX, angleY, lastTime, null);
		}
		public SkewStage To(double angleX, double angleY, double time)
		{
			return this.To(angleX, angleY, time, null);
		}

		public SkewStage To(double angleX, double angleY, double time, EasingFunctions easing, EasingMode easingMode)
		{
			var easingFunc = easing.ToEasingFunction();
			// EasingMode is applied to the fresh easing object before it is passed on.
			easingFunc.EasingMode = easingMode;

			return this.To(angleX, angleY, time, easingFunc);
		}

		public SkewStage To(double angleX, double angleY, double time, EasingFunctionBase easing)
		{
			this.Actions.CheckNewTime(time);
			var action = new SkewAction()
			{
				LinkMode = LinkModes.Continuous,
				Easing = easing,
				Time = time.ToTime(),
				AngleX = angleX,
				AngleY = angleY
			};

			this.Actions.Add(action);
			return this;
		}
	}
}
