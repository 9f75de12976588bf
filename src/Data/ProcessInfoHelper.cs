using System;

namespace Data
{
    public enum ProcessInfoTypeEnum
    {
        Unknown,
        Malware,
        UserInstalled
    }

    public class ProcessInfoHelper
    {
        /// <summary>
        /// Malware when the file name is in the malware list, whatever its case; UserInstalled when
        /// the path lies under a Program Files folder; else Unknown.
        /// </summary>
        public static ProcessInfoTypeEnum GetProcessInfoTypeEnum(string path)
        {
            string fileName = System.IO.Path.GetFileName(path);
            if (DataContext.MalwareProcesses.Exists(malware => string.Equals(malware, fileName, StringComparison.OrdinalIgnoreCase)))
            {
                return ProcessInfoTypeEnum.Malware;
            }
            foreach (string variable in new[] { "ProgramFiles", "ProgramFiles(x86)" })
            {
                string folder = Environment.GetEnvironmentVariable(variable);
                if (!string.IsNullOrEmpty(folder) && path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                {
                    return ProcessInfoTypeEnum.UserInstalled;
                }
            }
            return ProcessInfoTypeEnum.Unknown;
        }
    }
}
