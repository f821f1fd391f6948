/*
 * Packs a prepared source folder into an .intunewin container by running the IntuneWinAppUtil.exe
 * tool, and reports progress and errors through the inherited MSIInstallation calls. The
 * constructor locates the tool once. Build may move the tool out of the temp folder, runs it
 * through create_intunewin_file, and judges success only by whether Output_file exists afterwards.
 * run_intuneWinAppUtil is the shared process runner, used for the build and for the version query
 * in Get_tool_version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using WixToolset.Dtf.WindowsInstaller;

namespace SetupBootstrapper.Includes{
    public class IntuneBuilder : MSIInstallation
    {
       public class IntuneWinBuildOptions
       {
            public string Source_folder{get;set;}
            public string Setup_file{get;set;}
            public string Output_file{get;set;}
            public string App_name{get;set;}
        }

        /// <summary>
        /// StdOut and StdErr start empty, so line appends and callers never meet null.
        /// </summary>
        public class ProcessResult
        {
            public int ExitCode {get; set;}
            public string StdOut {get;set;}
            public string StdErr {get;set;}

            public ProcessResult(){
                this.StdOut = "";  
                this.StdErr = ""; 
            }
        }

        private IntuneWinBuildOptions options;
        private string intuneWinAppUtil;    

        public IntuneBuilder(IntuneWinBuildOptions options){
            this.options = options;
            this.intuneWinAppUtil = GetIntuneWinAppUtil(Path.GetDirectoryName(this.options.Output_file)); 
        }

        public bool Build(){
            //  prepare IntuneWin Folder
            if(this.intuneWinAppUtil == ""){
                this.reportError("intune builder", "intune builder failed", "IntuneWinAppUtil.exe missing, please download latest version from\r\nhttps://github.com/microsoft/Microsoft-Win32-Content-Prep-Tool/raw/master/IntuneWinAppUtil.exe\r\nand place it next to the Installer Folder.", (int) SetupErrors.IntuneWinAppUtilMissing);
                return false;
            }
            // A tool found only in the temp folder is moved next to the output, and the search
            // runs again. If the move fails, that search can still find the temp copy, and the
            // build goes on with it.
            if(this.intuneWinAppUtil ==Path.Combine(Path.GetTempPath(), "IntuneWinAppUtil.exe")){ // try to move tool to targetdir
                try {
                    File.Move(Path.Combine(Path.GetTempPath(), "IntuneWinAppUtil.exe"), Path.Combine(Path.GetDirectoryName(this.options.Output_file), "IntuneWinAppUtil.exe"));
                } catch (Exception) {}   
                this.intuneWinAppUtil = GetIntuneWinAppUtil(Path.GetDirectoryName(this.options.Output_file));     
            }

            // Status Update
            statusUpdate("prepare Intune", this.Name);

            // intune builder start
            msiMessage("Initializing build");
            progressUpdate(new string[] { "1:", "0", "2:", "0", "3:", "0", "4:", "7" });       
            progressUpdate(new string[] { "1:", "1", "2:", "100", "3:", "1", "4:", "0" });      
            progressUpdate(new string[] { "1:", "8", "2:", "05", "3:", "0", "4:", "0" });      

            // create intunewin file
            create_intunewin_file();

            // final check
            if(!File.Exists(this.options.Output_file)){         
                this.reportError("intune builder", "intune builder failed", "failed to create .intunewin container", (int) SetupErrors.CriticalErrorOccured);
                return false;                
            }else{
                msiMessage("Build completed");
                progressUpdate(new string[] { "1:", "8", "2:", "100", "3:", "0", "4:", "0" });        
                statusUpdate("%statDone%", this.Name);   
                return true;              
            }
        }

        /// <summary>
        /// Checks in order the folder above the running assembly's folder (an assembly at
        /// C:\a\b\setup.exe gives C:\a\IntuneWinAppUtil.exe), target_dir, the temp folder and the
        /// result of Util.FindFileInPathEnv. It returns the first path that passes
        /// Util.HasReadAccessToFolder, exists and passes AuthenticodeTools.IsTrusted, or "" when
        /// none does, which Build treats as a missing tool.
        /// </summary>
        public static string GetIntuneWinAppUtil(string target_dir){
            string[] check_tool_location = {
                Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)), "IntuneWinAppUtil.exe"),
                Path.Combine(target_dir, "IntuneWinAppUtil.exe"),
                Path.Combine(Path.GetTempPath(), "IntuneWinAppUtil.exe"),
                Util.FindFileInPathEnv("IntuneWinAppUtil.exe")
            };
            foreach (string tool in check_tool_location)
            {
                if(Util.HasReadAccessToFolder(tool)){
                    if(File.Exists(tool)){
                        if(AuthenticodeTools.IsTrusted(tool)){
                            return tool;
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Runs the tool as -C source -s setup -o output folder -q, from the tool's own folder.
        /// Standard output lines are shown with the word INFO removed, and each standard error line
        /// is reported as an error. A non-zero exit reports the collected output and returns false.
        /// </summary>
        private bool create_intunewin_file(){
            this.msiMessage("IntuneWinAppUtil Version: "+Get_tool_version(Path.GetDirectoryName(this.options.Output_file)) + Environment.NewLine + this.intuneWinAppUtil);
            ProcessResult result = run_intuneWinAppUtil(this.intuneWinAppUtil,"-C "+quote_argument(this.options.Source_folder)+" -s "+quote_argument(this.options.Setup_file)+" -o "+quote_argument(Path.GetDirectoryName(this.options.Output_file))+" -q", Path.GetDirectoryName(this.intuneWinAppUtil), data => { 
                this.msiMessage(data.Replace("INFO", "")); 
            }, err => { 
                this.reportError("IntuneWinAppUtil", "report error", "."+err, (int) SetupErrors.GenericIntuneWinCmdLineError); 
             }, true);
            if(result.ExitCode != 0){
                this.reportError("IntuneWinAppUtil", "report error", Path.GetFileName(this.intuneWinAppUtil) +": "+ result.StdOut, (int) SetupErrors.GenericIntuneWinCmdLineError); 
                return false;
            }
            
            // finalize 
            progressUpdate(new string[] { "1:", "8", "2:", "90", "3:", "0", "4:", "0" }); 
            // The tool names its output after the setup file, such as "setup.intunewin" in the
            // output folder. It replaces an Output_file of an earlier build.
            string built = Path.Combine(Path.GetDirectoryName(this.options.Output_file), Path.GetFileNameWithoutExtension(this.options.Setup_file) + ".intunewin");
            // File.Move fails when the target exists, so an older Output_file is deleted first;
            // the name check skips that deletion when built already is Output_file, since it would
            // destroy the new container.
            if (!string.Equals(built, this.options.Output_file, StringComparison.OrdinalIgnoreCase)) File.Delete(this.options.Output_file);
            File.Move(built, this.options.Output_file);
            progressUpdate(new string[] { "1:", "8", "2:", "95", "3:", "0", "4:", "0" }); 

            // success
            return true;
        }

        /// <summary>
        /// Quotes one argument so the Windows command-line parser reads it back unchanged:
        /// backslashes stay literal except before a quote or the closing quote. Examples: C:\out\
        /// becomes "C:\out\\", a"b becomes "a\"b", and a null or empty value becomes "".
        /// Backslashes are counted and written out only once the next character is known.
        /// </summary>
        private static string quote_argument(string value){
            if(string.IsNullOrEmpty(value)){
                return "\"\"";
            }
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach(char c in value){
                if(c == '\\'){
                    backslashes++;
                    continue;
                }
                if(c == '"'){
                    // Each pending backslash is doubled, plus one more to escape the quote itself.
                    quoted.Append('\\', backslashes * 2 + 1);
                }else{
                    quoted.Append('\\', backslashes);
                }
                quoted.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Searches for the tool on its own instead of using a builder's path, runs it with -v
        /// synchronously, and returns the raw standard output, or "" when no tool is found or it
        /// exits non-zero.
        /// </summary>
        public static string Get_tool_version(string target_dir){
            string intuneWinAppUtil = GetIntuneWinAppUtil(target_dir);
            if(intuneWinAppUtil == "") return "";
            ProcessResult result = run_intuneWinAppUtil(intuneWinAppUtil,"-v", Path.GetDirectoryName(intuneWinAppUtil), null, null, false);
            if(result.ExitCode != 0){
                return "";
            }else{
                return result.StdOut;
            }
        }

       /// <summary>
       /// Redirects both streams and hides the window. With asyncRead, non-empty lines arrive
       /// through events, are appended to StdOut or StdErr with a newline, and are passed to the
       /// callbacks when these are not null. Without asyncRead, all of standard output is read,
       /// then all of standard error. Any exception, such as a tool that cannot start, sets
       /// ExitCode to SetupErrors.CriticalErrorOccured instead of throwing.
       /// </summary>
       private static ProcessResult run_intuneWinAppUtil(string fileName, string arguments, string workingDirectory, Action<string> onOutput, Action<string> onError, bool asyncRead){
            ProcessResult result = new ProcessResult();
            using (var process = new Process{
                StartInfo = new ProcessStartInfo
                {
                    FileName               = fileName,
                    Arguments              = arguments,
                    WorkingDirectory       = workingDirectory,
                    RedirectStandardOutput = true,
                    RedirectStandardError  = true,
                    UseShellExecute        = false,
                    CreateNoWindow         = true,
                }
            })
            {
                if (asyncRead){
                    process.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data)){
                            result.StdOut += e.Data + Environment.NewLine;
                            if (onOutput != null){
                                onOutput(e.Data);
                            }
                        } 
                        
                    };
                    process.ErrorDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data)){
                            result.StdErr += e.Data + Environment.NewLine;
                            if (onError != null){
                                onError(e.Data);   
                            }
                        } 
                    };
                }
                try
                {
                    process.Start();
                    if (asyncRead)
                    {
                        // Event reading can begin only after Start, and the handlers must already
                        // be attached, as they are above.
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                    }
                    else
                    {
                        result.StdOut = process.StandardOutput.ReadToEnd();
                        result.StdErr = process.StandardError.ReadToEnd();
                    }
                    process.WaitForExit();
                    result.ExitCode = process.ExitCode;
                }catch{
                    result.ExitCode = (int) SetupErrors.CriticalErrorOccured;
                }finally
                {
                  process.Dispose();
                }
            }
            return result;
        }
    }
}
