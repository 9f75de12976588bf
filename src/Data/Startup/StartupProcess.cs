namespace Data.Startup
{
    /// <summary>
    /// A program started with Windows: the Run value Item under BaseRegKey\SubRegKey, its
    /// command split into Path and Args.
    /// </summary>
    public class StartupProcess
    {
        public string Item;
        public string Path;
        public string Args;
        public string BaseRegKey;
        public string SubRegKey;
    }
}
