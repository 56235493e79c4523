/*
 * Builds the IndexOutOfRangeException used when an element's render transform is not a
 * TransformGroup.
 */
using System;
using System.Windows;

namespace ElementSprite
{
    internal static class InnerUIElementExceptions
    {
        public static Exception CreateTransformIndexOutOfRange()
        {
            return new IndexOutOfRangeException("TransformIndex out of range");
        }
    }
}
