/*
 * Records rotation actions and turns them into keyframe animations of the Angle, CenterX and
 * CenterY of a RotateTransform inside the element's TransformGroup. Set adds discrete actions and
 * To adds continuous ones with optional easing; overloads without centers pass NaN, and overloads
 * without a time derive one from GetLastTime. GenerateStoryboard later builds up to three child
 * animations, one for each property that received at least one value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	public class RotateStage : ActionStage
	{

		List<RotateAction> _actions = new List<RotateAction>();
		public ICollection<RotateAction> Actions
		{
			get { return this._actions; }
		}

		public override Storyboard GenerateStoryboard(UIElement element)
		{
			Storyboard sb = new Storyboard();
			sb.AutoReverse = this.AutoReverse;
			sb.RepeatBehavior = this.RepeatBehavior;

			// Locates the RotateTransform among the render transform's children; if there is none,
			// an empty storyboard is returned and the actions are not used.
			int index = element.RenderTransformIndexOf<RotateTransform>();
			if (index < 0)
				return sb;

			RotateTransform targetValue = element.RenderTransformGetChild<RotateTransform>(index);
			// For index 2 this yields (UIElement.RenderTransform).(TransformGroup.Children)[2], to
			// which each property name is appended.
			string childPath = string.Format("(UIElement.RenderTransform).(TransformGroup.Children)[{0}]", index);

			DoubleAnimationUsingKeyFrames angleAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(angleAnim, new PropertyPath(string.Format("{0}.(RotateTransform.Angle)", childPath)));

			DoubleAnimationUsingKeyFrames centerXAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(centerXAnim, new PropertyPath(string.Format("{0}.(RotateTransform.CenterX)", childPath)));

			DoubleAnimationUsingKeyFrames centerYAnim = new DoubleAnimationUsingKeyFrames();
			Storyboard.SetTargetProperty(centerYAnim, new PropertyPath(string.Format("{0}.(RotateTransform.CenterY)", childPath)));

			// Starting values are read from the transform now, so each animation begins from the
			// element's current state.
			var angleInitKeyFrame = new DiscreteDoubleKeyFrame(targetValue.Angle, TimeSpan.Zero);
			var centerXInitKeyFrame = new DiscreteDoubleKeyFrame(targetValue.CenterX, TimeSpan.Zero);
			var centerYInitKeyFrame = new DiscreteDoubleKeyFrame(targetValue.CenterY, TimeSpan.Zero);

			foreach (var action in this.Actions)
			{
				// Each property is filtered separately: an action with NaN centers still adds an
				// angle keyframe but none for the centers.
				if (double.IsNaN(action.Angle) == false)
				{
					var angleKeyFrame = action.GenerateDoubleKeyFrame(action.Angle);
					angleAnim.KeyFrames.Add(angleKeyFrame);
				}
				if (double.IsNaN(action.CenterX) == false)
				{
					var centerKeyFrame = action.GenerateDoubleKeyFrame(action.CenterX);
					centerXAnim.KeyFrames.Add(centerKeyFrame);
				}
				if (double.IsNaN(action.CenterY) == false)
				{
					var centerKeyFrame = action.GenerateDoubleKeyFrame(action.CenterY);
					centerYAnim.KeyFrames.Add(centerKeyFrame);
				}

			}
			// A property gets its starting keyframe and a child animation only when some action
			// set it, so untouched properties are left unanimated.
			if (angleAnim.KeyFrames.Count > 0)
			{
				angleAnim.KeyFrames.Insert(0, angleInitKeyFrame);
				sb.Children.Add(angleAnim);
			}
			if (centerXAnim.KeyFrames.Count > 0)
			{
				centerXAnim.KeyFrames.Insert(0, centerXInitKeyFrame);
				sb.Children.Add(centerXAnim);
			}
			if (centerYAnim.KeyFrames.Count > 0)
			{
				centerYAnim.KeyFrames.Insert(0, centerYInitKeyFrame);
				sb.Children.Add(centerYAnim);
			}

			return sb;
		}

		public RotateStage Set(double angle)
		{
			double lastTime = this.Actions.GetLastTime();
			// Centers are NaN so this action only moves the angle; the time is the last recorded
			// one.
			return this.Set(angle, double.NaN, double.NaN, lastTime);
		}
		public RotateStage Set(double angle, double centerX, double centerY)
		{
			double lastTime = this.Actions.GetLastTime();
			return this.Set(angle, centerX, centerY, lastTime);
		}
		public RotateStage Set(double angle, double time)
		{
			return this.Set(angle, double.NaN, double.NaN, time);
		}
		public RotateStage Set(double angle, double centerX, double centerY, double time)
		{
			this.Actions.CheckNewTime(time);
			var action = new RotateAction()
			{
				LinkMode = LinkModes.Discrete,
				Time = time.ToTime(),
				Angle = angle,
				CenterX = centerX,
				CenterY = centerY
			};

			this.Actions.Add(action);
			return this;
		}

		public RotateStage To(double angle)
		{
			// 0.23 is added to the last recorded time, so after an action at 0.5 this one lands at
			// 0.73.
			double lastTime = 0.23 + this.Actions.GetLastTime();
			return this.To(angle, double.NaN, double.NaN, lastTime, null);
		}

		public RotateStage To(double angle, double centerX, double centerY)
		{
			double lastTime = 0.23 + this.Actions.GetLastTime();
			return this.To(angle, centerX, centerY, lastTime, null);
		}
		public RotateStage To(double angle, double time)
		{
			return this.To(angle, double.NaN, double.NaN, time, null);
		}

		public RotateStage To(double angle, double centerX, double centerY, double time)
		{
			return this.To(angle, centerX, centerY, time, null);
		}

		public RotateStage To(double angle, double time, EasingFunctions easing, EasingMode easingMode)
		{
			var easingFunc = easing.ToEasingFunction();
			// The mode is set on the easing object created here, before it is stored in the
			// action.
			easingFunc.EasingMode = easingMode;
			return this.To(angle, double.NaN, double.NaN, time, easingFunc);
		}
		public RotateStage To(double angle, double centerX, double centerY, double time, EasingFunctions easing, EasingMode easingMode)
		{
			var easingFunc = easing.ToEasingFunction();
			easingFunc.EasingMode = easingMode;
			return this.To(angle, centerX, centerY, time, easingFunc);
		}

		public RotateStage To(double angle, double centerX, double centerY, double time, EasingFunctionBase easing)
		{
			this.Actions.CheckNewTime(time);
			var action = new RotateAction()
			{
				LinkMode = LinkModes.Continuous,
				Easing = easing,
				Time = time.ToTime(),
				Angle = angle,
				CenterX = centerX,
				CenterY = centerY
			};

			this.Actions.Add(action);
			return this;
		}
	}
}
