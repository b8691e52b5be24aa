namespace MireVio.ModelViewer
{
    /// <summary>
    /// What a load was asked for and by which viewer, handed to the loader and the scene setup.
    /// </summary>
    public class ModelLoadContext
    {
        public string filePath;
        public bool reportOverIPC;
        public MV_LoadModel godClass;
    }
}
