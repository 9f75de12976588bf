using System.Collections.Generic;
using Data.Privacy;

namespace Data
{
    public class Options
    {
        /// <summary>
        /// Built on first use of Options, so DataContext.PrivacyScannerRoots must be filled by
        /// then.
        /// </summary>
        public static Options Instance = new Options();

        /// <summary>
        /// The same object as DataContext.RegistryScanSettings, so changes made through either show
        /// in both.
        /// </summary>
        public RegistryScanSettings RegistryScanSettings = DataContext.RegistryScanSettings;
        public GeneralSettings GeneralSettings = new GeneralSettings();
        /// <summary>
        /// Ids of the privacy paths to scan: every path of DataContext.PrivacyScannerRoots.
        /// </summary>
        public List<string> PrivacySettings = new List<string>();

        private Options()
        {
            foreach (PrivacyScannerRoot root in DataContext.PrivacyScannerRoots)
            {
                foreach (PrivacyScannerItem application in root.ChildItems)
                {
                    // Only third-level items, the paths, are added; duplicate ids are kept.
                    foreach (PrivacyScannerItem path in application.ChildItems)
                    {
                        PrivacySettings.Add(path.Id);
                    }
                }
            }
        }
    }

    public class GeneralSettings
    {
        public bool CreateRestorePointBeforeFixing = true;
    }

    /// <summary>
    /// Which registry scanners run; each is on.
    /// </summary>
    public class RegistryScanSettings
    {
        public bool ScanApplicationPaths = true;
        public bool ScanSharedDLLs = true;
    }
}
