/*
 * Builds the plain Exception thrown when a new action time falls before the last action time, with
 * both times in its message.
 */
using System;

namespace ElementSprite
{
    internal static class InnerActionStageExceptions
    {
        public static Exception CreateNewTimeCanNotSmallThanLastTimeEc(TimeSpan newTime, TimeSpan lastTime)
        {
            return new Exception(String.Format("The new time({0}) can not small than last time({1})", newTime, lastTime));
        }
    }
}
