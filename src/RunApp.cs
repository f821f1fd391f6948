/*
 * Decides how the setup starts. The constructor loads the configuration, looks for a bootstrap
 * helper and checks whether the program runs from optical media. It then either shows the wizard
 * in this process or relaunches through the helper. The bootstrap search must come before
 * prepareForDiskChange, because that check reads the bootstrap path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows.Forms;

namespace SetupBootstrapper
{
	public class RunApp
	{
		private string baseDir;
		private bool admin = false;
		private ConfigLoader config;
		private string runningExe;
		private string bootstrap;

		public RunApp(string baseDir, bool admin, string artifactInfoFile)
		{
			this.baseDir = baseDir;
			this.admin = admin;
            config = new ConfigLoader(this.baseDir, artifactInfoFile, "");
            config.SilentMode = false;
			bootstrap = searchBootstrap;
			runningExe = prepareForDiskChange();
			startSetup();
		}

		/// <summary>
		/// Checks the candidates in the listed order and returns the first one that exists,
		/// combined with baseDir. It returns an empty string when none exists.
		/// </summary>
		private string searchBootstrap
		{
			get
			{
				List<string> candidates = new List<string>();
				candidates.Add("bootstrap.exe");
				candidates.Add("Additional Content\\bootstrap.exe");
				candidates.Add("Additional Content\\Installer Data\\bootstrap.exe");
				foreach (string candidate in candidates)
				{
					if (File.Exists(Path.Combine(this.baseDir, candidate)))
					{
						return Path.Combine(this.baseDir, candidate);
					}
				}
				return "";
			}
		}

		private string prepareForDiskChange()
		{
			if (this.config.Media.Count >= 1)
			{
				string exePath = Application.ExecutablePath;
				DriveInfo driveInfo = new DriveInfo(exePath);
				// A plain substring test, so the check succeeds only when the exe path literally
				// contains the temp path.
				bool runsFromTemp = exePath.Contains(Path.GetTempPath());
				// The check needs a CD-ROM drive, a found helper and a launch outside temp. If any
				// of these fails, the empty result makes startSetup run the wizard here.
				if (driveInfo.DriveType == DriveType.CDRom && !string.IsNullOrEmpty(this.bootstrap) && !runsFromTemp)
				{
					return exePath;
				}
			}
			return "";
		}

		private void startSetup()
		{
			if (string.IsNullOrEmpty(this.runningExe))
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				if (this.admin)
				{
					new AdminWindow(this.baseDir, this.config).ShowDialog();
				}
				else
				{
					Application.Run(new Setup_Form(this.baseDir, this.config));
				}
			}
			else
			{
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				process.StartInfo.WorkingDirectory = Path.GetDirectoryName(this.runningExe);
				process.StartInfo.FileName = this.bootstrap;
				// The path is quoted so that spaces survive. For example, E:\setup.exe in admin
				// mode gives "E:\setup.exe" admin.
				process.StartInfo.Arguments = "\"" + this.runningExe + "\"";
				if (this.admin)
				{
					process.StartInfo.Arguments += " admin";
				}
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				// When the helper cannot start, the wizard opens in this process.
				try
				{
					process.Start();
				}
				catch (System.Exception)
				{
					// Clearing the path makes the recursive call take the in-process branch, so
					// the recursion goes at most one level deep.
					this.runningExe = "";
					startSetup();
				}
				process.Dispose();
			}
		}
	}
}
