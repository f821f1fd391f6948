/*
 * Data-contract classes whose DataMember names are the JSON keys of a Graph win32LobApp entity,
 * with nested detection rules, rules, icon, install experience and return codes. Field
 * initialisers supply fixed values. The auto-properties, such as DisplayName, FileName,
 * SetupFilePath and DisplayVersion, are left for the caller to fill and stay null otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace SetupBootstrapper.Includes{
    [DataContract]
    public class IntuneConfig{
        [DataMember(Name = "@odata.context")]
        public string ODataContext = "https://graph.microsoft.com/beta/$metadata#deviceAppManagement/mobileApps/$entity";
        [DataMember(Name = "@odata.type")]
        public string ODataType = "#microsoft.graph.win32LobApp";
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        [DataMember(Name = "publisher")]
        public string Publisher { get; set; }
        [DataMember(Name = "developer")]
        public string Developer { get; set; }
        [DataMember(Name = "fileName")]
        public string FileName { get; set; }
        /// <summary>
        /// IsFeatured and AllowAvailableUninstall both default to true.
        /// </summary>
        [DataMember(Name = "isFeatured")]
        public Boolean IsFeatured = true;
        [DataMember(Name = "privacyInformationUrl")]
        public string PrivacyInformationUrl = "https://www.vendor.example";
        [DataMember(Name = "informationUrl")]
        public string InformationUrl = "https://www.vendor.example";
        /// <summary>
        /// Both command lines call setup.exe with --silent; the uninstall command differs only by
        /// its trailing uninstall argument.
        /// </summary>
        [DataMember(Name = "installCommandLine")]
        public string InstallCommandLine = "setup.exe --silent";
        [DataMember(Name = "uninstallCommandLine")]
        public string UninstallCommandLine = "setup.exe --silent uninstall";
        [DataMember(Name = "allowedArchitectures")]
        public string AllowedArchitectures { get; set; }
        [DataMember(Name = "minimumSupportedWindowsRelease")]
        public string MinimumSupportedWindowsRelease = "1607";
        [DataMember(Name = "minimumFreeDiskSpaceInMB")]
        public int MinimumFreeDiskSpaceInMB{get;set;}
        [DataMember(Name = "allowAvailableUninstall")]
        public Boolean AllowAvailableUninstall = true;
        [DataMember(Name = "setupFilePath")]
        public string SetupFilePath{get;set;}
        [DataMember(Name = "displayVersion")]
        public string DisplayVersion{get;set;}
        /// <summary>
        /// Starts empty, so no requirement rule is sent unless a caller adds one.
        /// </summary>
        [DataMember(Name = "requirementRules")]
        public List<object> RequirementRules = new List<object>();
        [DataMember(Name = "detectionRules")]
        public List<Win32LobAppProductCodeDetection> DetectionRules { get; set;}
        [DataMember(Name = "rules")]
        public List<Win32LobAppProductCodeRule> Rules { get; set;}
        [DataMember(Name = "largeIcon")]
        public Win32LobAppIcon Icon{get;set;}
        [DataMember(Name = "installExperience")]
        public Win32LobAppInstallExperience InstallExperience = new Win32LobAppInstallExperience();
        /// <summary>
        /// Exit code 0 maps to success and 100 to failed; no other code has an entry here.
        /// </summary>
        [DataMember(Name = "returnCodes")]
        public List<Win32LobAppReturnCode> ReturnCodes = new List<Win32LobAppReturnCode>(){
            new Win32LobAppReturnCode(){ReturnCode = 0, Type = "success"},
            new Win32LobAppReturnCode(){ReturnCode = 100, Type = "failed"}            
        };
    }

    /// <summary>
    /// Detects the installed product by its product code, matching when the installed version is
    /// greater than or equal to ProductVersion.
    /// </summary>
    [DataContract]
    public class Win32LobAppProductCodeDetection{
        [DataMember(Name = "@odata.type")]
        public string ODataType = "#microsoft.graph.win32LobAppProductCodeDetection";
        [DataMember(Name = "productCode")]
        public string ProductCode{get;set;}
        [DataMember(Name = "productVersionOperator")]
        public string ProductVersionOperator = "greaterThanOrEqual";
        [DataMember(Name = "productVersion")]
        public string ProductVersion{get;set;}
    }

    /// <summary>
    /// The same product-code check as the detection type, but placed in the rules list and marked
    /// with ruleType detection.
    /// </summary>
    [DataContract]
    public class Win32LobAppProductCodeRule{
        [DataMember(Name = "@odata.type")]
        public string ODataType = "#microsoft.graph.win32LobAppProductCodeRule";
        [DataMember(Name = "ruleType")]
        public string RuleType = "detection";
        [DataMember(Name = "productCode")]
        public string ProductCode{get;set;}
        [DataMember(Name = "productVersionOperator")]
        public string ProductVersionOperator = "greaterThanOrEqual";
        [DataMember(Name = "productVersion")]
        public string ProductVersion{get;set;}
    }
    
    /// <summary>
    /// The install runs under the system account, and device restarts are allowed.
    /// </summary>
    [DataContract]
    public class Win32LobAppInstallExperience{
        [DataMember(Name = "runAsAccount")]
        public string RunAsAccount = "system";
        [DataMember(Name = "deviceRestartBehavior")]
        public string DeviceRestartBehavior = "allow";
    }

    [DataContract]
    public class Win32LobAppReturnCode{
        [DataMember(Name = "returnCode")]
        public Int32 ReturnCode{get;set;}
        [DataMember(Name = "type")]
        public string Type{get;set;}            
    }

    /// <summary>
    /// Type defaults to image/png, the same type that the data prefix in Value carries.
    /// </summary>
    [DataContract]
    public class Win32LobAppIcon{
        [DataMember(Name = "value")]
        // value contains big icon in the format "data:image/png;base64,<iconbase64string>"
        public string Value{get;set;}
        [DataMember(Name = "type")]
        public string Type  = "image/png";
    }

    
}
