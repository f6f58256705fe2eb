namespace Bowser
{
    /// <summary>
    /// Scene data that drops its runtime subscribers when the logic using it ends.
    /// </summary>
    public interface IDataLifecycle
    {
        void Clear();
    }
}
