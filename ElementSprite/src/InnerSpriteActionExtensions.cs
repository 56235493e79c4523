/*
 * Helpers that turn sprite actions into double key frames and keep a list of actions in time
 * order. CheckNewTime guards an append against going back in time, and GetLastTime reads where the
 * list ends. Both helpers use seconds and look only at the collection's last item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace ElementSprite
{
    internal static class InnerSpriteActionExtensions
    {
        public static DoubleKeyFrame GenerateDoubleKeyFrame(this SpriteAction action, Double value)
        {
            DoubleKeyFrame keyFrame = null;
            // Only Continuous gives an interpolating frame; every other mode jumps straight to the
            // value at its KeyTime.
            if (action.LinkMode == LinkModes.Continuous)
            {
                var easingKeyFrame = new EasingDoubleKeyFrame();
                // With no easing set, the frame keeps a null easing function and interpolates
                // linearly toward its value.
                if (action.Easing != null)
                    easingKeyFrame.EasingFunction = action.Easing;
                keyFrame = easingKeyFrame;
            }
            else keyFrame = new DiscreteDoubleKeyFrame();
            keyFrame.KeyTime = action.Time;
            keyFrame.Value = value;
            return keyFrame;
        }

        /// <summary>
        /// Assumes the collection is already in time order, because only the last item is compared,
        /// and an equal time passes. For example, with the last action at 2 s, a new time of 1.5
        /// throws and a new time of 2 passes.
        /// </summary>
        public static void CheckNewTime<T>(this ICollection<T> actions, Double newTime) where T : SpriteAction
        {
            if (actions.Count == 0) return;
            var newTimeSpan = newTime.ToTime();
            var lastActionFrame = actions.Last();
            // KeyTime.TimeSpan throws unless the last action's Time was set from a TimeSpan.
            if (lastActionFrame.Time.TimeSpan > newTimeSpan) throw InnerActionStageExceptions.CreateNewTimeCanNotSmallThanLastTimeEc(newTimeSpan, lastActionFrame.Time.TimeSpan);
        }

        public static Double GetLastTime<T>(this ICollection<T> actions) where T : SpriteAction
        {
            // An empty list counts as ending at 0 seconds.
            if (actions.Count == 0) return 0;
            var actionFrame = actions.Last();
            return actionFrame.Time.TimeSpan.TotalSeconds;
        }
    }
}
