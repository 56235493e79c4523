/*
 * Collects timed translate actions through chainable Set and To calls and turns them into a
 * Storyboard that animates the X and Y of the element's TranslateTransform. Each call checks its
 * time with CheckNewTime, builds a TranslateAction and appends it, so keyframes follow call order.
 * GenerateStoryboard finds the translate transform by its index in the group and builds one
 * keyframe animation per axis. Each animation is led by a zero-time discrete keyframe holding the
 * current value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ElementSprite
{
    public class TranslateStage : ActionStage
    {
        private List<TranslateAction> _actions = new List<TranslateAction>();

        public ICollection<TranslateAction> Actions
        {
            get { return this._actions; }
        }

        public override Storyboard GenerateStoryboard(UIElement element)
        {
            var storyboard = new Storyboard();

            storyboard.AutoReverse = AutoReverse;
            storyboard.RepeatBehavior = RepeatBehavior;

            // An element without a TranslateTransform child gets a storyboard with no animations,
            // though it still carries AutoReverse and RepeatBehavior.
            var index = element.RenderTransformIndexOf<TranslateTransform>();

            if (index < 0) return storyboard;

            var transform = element.RenderTransformGetChild<TranslateTransform>(index);
            // In Sprite's group the translate transform is fourth, so index 3 yields the path
            // (UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X).
            var transformPropertyName = String.Format("(UIElement.RenderTransform).(TransformGroup.Children)[{0}]", index);
            var animationX = new DoubleAnimationUsingKeyFrames();

            Storyboard.SetTargetProperty(animationX, new PropertyPath(String.Format("{0}.(TranslateTransform.X)", transformPropertyName)));

            var animationY = new DoubleAnimationUsingKeyFrames();

            Storyboard.SetTargetProperty(animationY, new PropertyPath(String.Format("{0}.(TranslateTransform.Y)", transformPropertyName)));

            // Captured when the storyboard is generated, so each run starts from wherever the
            // element is at that moment.
            var originalKeyFrameX = new DiscreteDoubleKeyFrame(transform.X, TimeSpan.Zero);
            var originalKeyFrameY = new DiscreteDoubleKeyFrame(transform.Y, TimeSpan.Zero);

            foreach (var action in this.Actions)
            {
                // A NaN coordinate leaves that axis out of this action, e.g. To(double.NaN, 50)
                // adds a Y keyframe only.
                if (!Double.IsNaN(action.X))
                {
                    var keyFrame = action.GenerateDoubleKeyFrame(action.X);

                    animationX.KeyFrames.Add(keyFrame);
                }
                if (!Double.IsNaN(action.Y))
                {
                    var keyFrame = action.GenerateDoubleKeyFrame(action.Y);

                    animationY.KeyFrames.Add(keyFrame);
                }
            }
            // The starting keyframe is inserted only when the axis got keyframes, so an axis no
            // action touches is not animated at all.
            if (animationX.KeyFrames.Count > 0)
            {
                animationX.KeyFrames.Insert(0, originalKeyFrameX);
                storyboard.Children.Add(animationX);
            }
            if (animationY.KeyFrames.Count > 0)
            {
                animationY.KeyFrames.Insert(0, originalKeyFrameY);
                storyboard.Children.Add(animationY);
            }

            return storyboard;
        }

        public TranslateStage Set(Double x, Double y)
        {
            // Takes its time from GetLastTime with no offset, unlike the short form of To.
            var time = this.Actions.GetLastTime();

            return this.Set(x, y, time);
        }

        public TranslateStage Set(Double x, Double y, Double time)
        {
            // The time is checked before the action is built, so nothing is appended if
            // CheckNewTime throws.
            this.Actions.CheckNewTime(time);

            var action = new TranslateAction
            {
                LinkMode = LinkModes.Discrete,
                Time = time.ToTime(),
                X = x,
                Y = y
            };

            Actions.Add(action);

            return this;
        }

        public TranslateStage To(Double x, Double y)
        {
            // Adds 0.23 to the last time, so after an action at 1.0 this one lands at 1.23.
            var time = 0.23 + this.Actions.GetLastTime();

            return this.To(x, y, time, null);
        }

        public TranslateStage To(Double x, Double y, Double time)
        {
            return this.To(x, y, time, null);
        }

        public TranslateStage To(Double x, Double y, Double time, EasingFunctions easing, EasingMode easingMode)
        {
            // The enum becomes an easing object whose mode is set before it is stored on the
            // action.
            var easingFunction = easing.ToEasingFunction();

            easingFunction.EasingMode = easingMode;

            return this.To(x, y, time, easingFunction);
        }

        public TranslateStage To(Double x, Double y, Double time, EasingFunctionBase easing)
        {
            this.Actions.CheckNewTime(time);

            var action = new TranslateAction
            {
                LinkMode = LinkModes.Continuous,
                Easing = easing,
                Time = time.ToTime(),
                X = x,
                Y = y
            };

            Actions.Add(action);

            return this;
        }
    }
}
