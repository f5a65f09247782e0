/*
 * User-scoped settings, read through one shared instance. Each property reads and writes its value
 * by name and falls back to its declared default.
 */
using System.Configuration;

namespace TalvaVex
{
    // The add-in's settings; every address points at this machine.
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this one instance for synchronised access, and it is the instance
        /// every caller shares.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        public static bool IsEnableAlphaFeatures => Default.EnableAlphaFeatures;

        [UserScopedSetting, DefaultSettingValue("EN-GB")]
        public string LanguageCode { get => (string)this["LanguageCode"]; set => this["LanguageCode"] = value; }

        /// <summary>
        /// Empty by default. DocumentOpen stores the opened workbook's JobID here, and
        /// ThisAddIn.UnitId reads it back.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string JobID { get => (string)this["JobID"]; set => this["JobID"] = value; }

        [UserScopedSetting, DefaultSettingValue("true")]
        public bool EnableAlphaFeatures { get => (bool)this["EnableAlphaFeatures"]; set => this["EnableAlphaFeatures"] = value; }

        [UserScopedSetting, DefaultSettingValue("http://localhost:8085/")]
        public string ServerUrl { get => (string)this["ServerUrl"]; set => this["ServerUrl"] = value; }

        [UserScopedSetting, DefaultSettingValue("http://localhost:8085/signalr")]
        public string HubUrl { get => (string)this["HubUrl"]; set => this["HubUrl"] = value; }

        [UserScopedSetting, DefaultSettingValue("talvavex.db")]
        public string LocalDbPath { get => (string)this["LocalDbPath"]; set => this["LocalDbPath"] = value; }
    }
}
