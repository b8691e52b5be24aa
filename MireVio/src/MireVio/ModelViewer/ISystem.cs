namespace MireVio.ModelViewer
{
    /// <summary>
    /// Marks a system that the ServiceLocator can hold.
    /// </summary>
    public interface ISystem
    {
    }
}
