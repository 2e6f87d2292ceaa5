/*
 * Stores each value per user through ApplicationSettingsBase: every property reads and writes the
 * base indexer under its own name, and casts the stored object back to its declared type. Until a
 * value is saved, the DefaultSettingValue text is converted to that type and returned.
 */
using System.Configuration;
using System.Windows;

namespace Spotlight.Wpf.Properties
{
    /// <summary>
    /// The user's settings: the first-run flag and the main window's place, size and state, which
    /// MainWindow.xaml binds both ways. The defaults open a normal window where the system places it.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so that access to it from several threads
        /// is locked.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool FirstRun
        {
            // nameof keeps the key equal to the property name. A key that matches no property
            // makes the indexer throw SettingsPropertyNotFoundException.
            get => (bool)this[nameof(FirstRun)];
            set => this[nameof(FirstRun)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double WindowTop
        {
            get => (double)this[nameof(WindowTop)];
            set => this[nameof(WindowTop)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double WindowLeft
        {
            get => (double)this[nameof(WindowLeft)];
            set => this[nameof(WindowLeft)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("768")]
        public double WindowHeight
        {
            get => (double)this[nameof(WindowHeight)];
            set => this[nameof(WindowHeight)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1024")]
        public double WindowWidth
        {
            get => (double)this[nameof(WindowWidth)];
            set => this[nameof(WindowWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState WindowState
        {
            // The default text "Normal" is parsed into the WindowState enum by name.
            get => (WindowState)this[nameof(WindowState)];
            set => this[nameof(WindowState)] = value;
        }
    }
}
