namespace Bowser.Core
{
    /// <summary>
    /// The local player's locomotion, handed in by the game app.
    /// </summary>
    public interface IMovementManager
    {
        void ForceMoveAndTurnDisabled(bool moveDisabled, bool turnDisabled);
    }
}
