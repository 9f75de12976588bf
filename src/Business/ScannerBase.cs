/*
 * Base for scanners: each instance owns a root node for its results and a display name, which
 * ToString returns.
 */
using Data.Registry;

namespace Business
{
    public abstract class ScannerBase
    {
        public BadRegistryKey RootNode = new BadRegistryKey();
        public abstract string ScannerName
        {
            get;
        }

        public override string ToString()
        {
            return this.ScannerName;
        }
    }
}
