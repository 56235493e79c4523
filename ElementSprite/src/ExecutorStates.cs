/*
 * The three states an executor reports: idle, executing or paused.
 */
namespace ElementSprite
{
    public enum ExecutorStates
    {
        Idle,
        Executing,
        Paused
    }
}
