/*
 * Holds the program's shared data in static members, all filled once by the static constructor on
 * first use of the class. It reads an embedded list of process names and an embedded
 * semicolon-separated CSV, building the CSV rows into a tree of privacy-scan roots, applications
 * and paths. It then creates default registry scan settings and one-click scan state.
 */
using LumenWorks.Framework.IO.Csv;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Common.Extension;
using Data.Privacy;

namespace Data
{
	public class DataContext
	{
		public static MainDS MainDS = new MainDS();
		public static BindingList<ProcessInfo> ProcessInfos { get; set; } = new BindingList<ProcessInfo>();
		public static List<RestorePoint> RestorePoints { get; set; } = new List<RestorePoint>();
		public static List<RegistryEntry> ProblemRegistryEntries { get; set; } = new List<RegistryEntry>();
		public static RegistryScanSettings RegistryScanSettings { get; set; }
		public static OneClickScanState OneClickScanState { get; set; }

		public static bool FoundUnwantedProcess = false;

		static DataContext()
		{
			// read malware process names
			MalwareProcesses = new List<string>();
			using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + ".MalwareProcessList.txt")))
			{
				string content = sr.ReadToEnd();
				// Splitting on '\n' alone leaves the '\r' of any CRLF line end on each entry, so
				// the Trim extension is passed '\r' among its characters.
				MalwareProcesses.AddRange(content.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
				MalwareProcesses.Trim(new[] { '\n', '\r', ' ' });
			}

			// privacy scanning
			PrivacyScannerRoots = new List<PrivacyScannerRoot>();

			// These carry the current root and application across rows, so later rows with blank
			// leading columns attach to them.
			PrivacyScannerRoot scanRoot = null;
			PrivacyScannerApplication application = null;
			using (var processRoots = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + ".PrivacyAndHistoryCleaner.csv")))
			using (var csv = new CsvReader(processRoots, false, ';'))
			{
				while (csv.ReadNextRecord())
				{
					// Columns 1 to 3 build the tree by position; rows "A;;;;;x", ";B;;;;x",
					// ";;p;q;r;x" give root A with application B holding one path.
					if (!string.IsNullOrEmpty(csv[0]))  // new root node
					{
						scanRoot = new PrivacyScannerRoot(csv[0], csv[5]);
						// Cleared so a path row under a new root cannot attach to the previous
						// root's application.
						application = null;
						PrivacyScannerRoots.Add(scanRoot);
					}

					if (!string.IsNullOrEmpty(csv[1]))  // new application
					{
						application = new PrivacyScannerApplication(csv[1], csv[5]);
						scanRoot.AddItem(application);
					}

					// Relies on an application already set for this root, either on this row or an
					// earlier one.
					if (!string.IsNullOrEmpty(csv[2]))
					{
						application.AddItem(new PrivacyScannerPath(csv[2], csv[3], csv[4], csv[5]));
					}
				}
			}

			RegistryScanSettings = new RegistryScanSettings();
			OneClickScanState = new OneClickScanState();

		}

		public static List<string> MalwareProcesses;

		public static List<PrivacyScannerRoot> PrivacyScannerRoots;

		// 解除安装列表
		public static List<UninstallManager.ProgramInfo> ProgramsToUninstall;
	}
}
