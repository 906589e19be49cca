/*
 * Defines the per-user settings, each stored through ApplicationSettingsBase's indexer under the
 * property's own name. Defaults are given as strings, and the base class converts them to the
 * property's type. One synchronized instance is shared through Default.
 */
using System.Configuration;

namespace YourTube.Properties
{
    /// <summary>
    /// The user's settings, saved when the program exits.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that it can be read and written from several threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Empty: the working folder.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string OutputFolder
        {
            // The indexer key must match the property name exactly, because the base class finds
            // the setting's attributes by that name.
            get { return (string)this["OutputFolder"]; }
            set { this["OutputFolder"] = value; }
        }

        /// <summary>
        /// When no saved value exists, the base class converts the default text "False" to a bool.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Overwrite
        {
            get { return (bool)this["Overwrite"]; }
            set { this["Overwrite"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("mp3")]
        public string AudioOutputExtension
        {
            get { return (string)this["AudioOutputExtension"]; }
            set { this["AudioOutputExtension"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("mp4")]
        public string VideoOutputExtension
        {
            get { return (string)this["VideoOutputExtension"]; }
            set { this["VideoOutputExtension"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoStart
        {
            get { return (bool)this["AutoStart"]; }
            set { this["AutoStart"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoRemove
        {
            get { return (bool)this["AutoRemove"]; }
            set { this["AutoRemove"] = value; }
        }
    }
}
