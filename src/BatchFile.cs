using System;
using System.Collections.Generic;
using System.IO;

namespace SetupBootstrapper
{
	/// <summary>
	/// Summary: Allows you to create the advertise or install batch file
	/// </summary>
	public class BatchFile
	{
		DirectoryInfo di;
		string batchFile;
		string productName;
		BatchFileType type;

		#region Properties

		/// <summary>
		/// Get or set the target path of the batch file
		/// </summary>
		public string TargetPath { get; set; }
		/// <summary>
		/// Get or set value which indicate if the ALLUSERS property is enable
		/// </summary>
		public bool AllUser { get; set; }
		/// <summary>
		/// Get or set value which indicate if BatchFile is enable
		/// </summary>
		public bool Enabled { get; set; }
		
		/// <summary>
		/// Get value which indicate if target path of the batch file exist
		/// </summary>
		public bool DirExist
		{
			get
			{
				// DirectoryInfo caches Exists, so Refresh is needed to see a directory created
				// after di was built. di is only set by Create, so reading this earlier throws
				// NullReferenceException.
				di.Refresh();
				if ( di.Exists )
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		#endregion

		#region Contructor

		public BatchFile ( string productName, BatchFileType type )
		{
			this.productName = productName;
			this.type = type;
			Enabled = true;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Create the batch file
		/// </summary>
		/// <returns>True if the batch file are created</returns>
		public bool Create(List<string> filesToRun, List<LibraryManager> libraryManagers)
		{
			bool returnValue;
			string batchAddinString;

			if (Enabled)
			{
				try
				{
					// Any exception here, such as a null TargetPath or an IO error, is caught
					// below and reported as false. A partly written file may remain.
					di = new DirectoryInfo(TargetPath);

					if ( !DirExist ) { di.Create(); }

					batchAddinString = createLMBatchString(libraryManagers);

					// Any other type writes no file but still returns true.
					switch (type)
					{
						case BatchFileType.Install:
							createInstallBatchFile(filesToRun, batchAddinString); 
							break;
						case BatchFileType.Advertise:
							createAdvertiseBatchFile(filesToRun, batchAddinString); 
							break;
					}
					returnValue = true;
				}
				catch
				{
					returnValue = false;
				}
			}
			else
			{
				return false;
			}
			return returnValue;
		}

        private string createLMBatchString(List<LibraryManager> libraryManagers)
        {
            string lmBatchAddin = "";
            foreach(LibraryManager lm in libraryManagers)
            {
                // Only library managers whose request is done get a line. An empty list gives an
                // empty string.
                if (lm.Request == Request.done)
                {
                    // The content tool is run from the Library Manager folder under the admin path,
                    // e.g. C:\Admin\Library Manager\tool.exe for AdminTargetPath C:\Admin.
                    string adminTool = "\"" + Path.Combine(lm.AdminTargetPath, "Library Manager", Path.GetFileName(lm.SLMBin)) + "\"";
                    // Each entry ends with CRLF, so a non-empty result ends with a line break.
                    lmBatchAddin += adminTool + " \"" + lm.AdminTargetPath + "\" -unattended -autoclose -supportold -copyto \"" + lm.DefaultTargetPath + "\"" + "\r\n";
                }
            }
            return lmBatchAddin.TrimEnd(Path.DirectorySeparatorChar);
        }

		/// <summary>
		/// Delete the batch file
		/// </summary>
		/// <returns>True if the batch file are deleted</returns>
		public bool Delete ()
		{
			try
			{
				// batchFile stays null until a create method has run. File.Delete then throws, and
				// the method returns false.
				File.Delete ( batchFile );
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Add a string in the batch file
		/// </summary>
		/// <param name="text">The string to add</param>
		public void Write ( string text )
		{
			// This only appends to a file that already exists. Otherwise the text is dropped
			// silently.
			if ( File.Exists ( batchFile ) && Enabled )
			{
				using ( StreamWriter sw = new StreamWriter ( batchFile, true ) )
				{
					sw.WriteLine ( text );					
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Create the install batch file
		/// </summary>
		private void createInstallBatchFile ( List<string> filesToRun, string lmBatch )
		{
			batchFile = Path.Combine(TargetPath, productName + "_install.bat");

			string allUsersProperty = "";
			if ( AllUser )
			{
				allUsersProperty = " ALLUSERS=1";
			}

			if ( File.Exists(batchFile) )
			{
				Delete();
			}
			
			if ( DirExist )
			{
				using (StreamWriter sw = new StreamWriter ( batchFile ))
				{
					// Entête du fichier
					sw.WriteLine ( "REM " + productName + " Installation BatchFile" );
					sw.WriteLine ( "REM -------------------------------------------------------" );
					sw.WriteLine (); // Saut de ligne
                    // Contenu du fichier
                    foreach ( string f in filesToRun)
                    { 
                        // /qr runs with reduced UI. With AllUser set, a line reads: msiexec /i
                        // "a.msi" /qr ALLUSERS=1.
                        sw.WriteLine ( "msiexec /i \"" + f + "\" /qr" + allUsersProperty);
                    }

                    // This runs after every installer line, so the packages are copied once the
                    // products are installed. An empty string still writes a blank line.
                    sw.WriteLine ( lmBatch );
				}
			}
		}

		/// <summary>
		/// Create the advertise batch file
		/// </summary>
		private void createAdvertiseBatchFile ( List<string> filesToRun, string lmBatch )
		{
			batchFile = Path.Combine(TargetPath, productName + "_advertise.bat");

			// /ju advertises for the current user and /jm for all users, giving /Ju or /Jm.
			string userScope = "u";
			if ( AllUser )
			{
				userScope = "m";
			}

			if ( File.Exists( batchFile ) )
			{
				Delete();
			}                                           
			
			if ( DirExist )
			{
				using ( StreamWriter sw = new StreamWriter ( batchFile ) )
				{
					// Entête du fichier
					sw.WriteLine ( "REM " + productName + " Advertise BatchFile" );
					sw.WriteLine ( "REM -------------------------------------------------------" );
					sw.WriteLine (); // Saut de ligne
                    // Contenu du fichier
                    foreach ( string f in filesToRun )
					{
                        sw.WriteLine ( "msiexec /J" + userScope + " \"" + f + "\" /qr");
					}

                    sw.WriteLine ( lmBatch );
				}
			}
		}

		#endregion
	}
}
