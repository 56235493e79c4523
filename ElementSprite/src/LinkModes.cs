/*
 * Marks how an action is linked: Set uses Discrete, To uses Continuous.
 */
namespace ElementSprite
{
    public enum LinkModes
    {
        Continuous,
        Discrete
    }
}
