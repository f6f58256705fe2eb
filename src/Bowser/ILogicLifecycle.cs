namespace Bowser
{
    /// <summary>
    /// A piece of game logic that its owner starts once, ticks every frame and ends.
    /// </summary>
    public interface ILogicLifecycle<T>
    {
        T Start();
        void Tick();
        void End();
    }
}
