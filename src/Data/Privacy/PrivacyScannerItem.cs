using System;
using System.Collections.Generic;

namespace Data.Privacy
{
    /// <summary>
    /// A node of the privacy cleaner's table: a root holds applications, an application paths.
    /// </summary>
    public class PrivacyScannerItem
    {
        public string Name;
        public string Id;
        public List<PrivacyScannerItem> ChildItems = new List<PrivacyScannerItem>();

        public PrivacyScannerItem(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public void AddItem(PrivacyScannerItem item)
        {
            ChildItems.Add(item);
        }
    }

    public class PrivacyScannerRoot : PrivacyScannerItem
    {
        public PrivacyScannerRoot(string name, string id) : base(name, id)
        {
        }
    }

    public class PrivacyScannerApplication : PrivacyScannerItem
    {
        public PrivacyScannerApplication(string name, string id) : base(name, id)
        {
        }
    }

    /// <summary>
    /// A folder to empty, or a file pattern such as %TEMP%\*.tmp whose matches are deleted.
    /// </summary>
    public class PrivacyScannerPath : PrivacyScannerItem
    {
        private readonly string _path;
        public bool IsDirectory;

        public PrivacyScannerPath(string name, string path, string isDirectory, string id) : base(name, id)
        {
            _path = path;
            IsDirectory = bool.Parse(isDirectory);
        }

        /// <summary>
        /// Environment variables are expanded on each read, so the path follows their values.
        /// </summary>
        public string Path
        {
            get { return Environment.ExpandEnvironmentVariables(_path); }
        }
    }
}
