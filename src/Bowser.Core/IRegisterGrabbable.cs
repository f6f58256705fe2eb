namespace Bowser.Core
{
    /// <summary>
    /// The game's interaction system, handed in by the game app; registered grabbables can be picked up.
    /// </summary>
    public interface IRegisterGrabbable
    {
        void RegisterGrabbableInstance(GrabbableData grabbable);
    }
}
