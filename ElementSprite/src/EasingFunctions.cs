/*
 * Names the easing curves that To turns into an easing object with ToEasingFunction.
 */
namespace ElementSprite
{
    public enum EasingFunctions
    {
        Back,
        Bounce,
        Circle,
        Cubic,
        Elastic,
        Quadratic,
        Quartic,
        Quintic,
        Sine
    }
}
