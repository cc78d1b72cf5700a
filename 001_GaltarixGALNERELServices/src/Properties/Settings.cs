using System.Configuration;

namespace Galtarix.GALNEREL.Services.Properties
{
    /// <summary>
    /// Service settings, read from the host's App.config section
    /// applicationSettings/Galtarix.GALNEREL.Services.Properties.Settings.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Whether operators may reject documents.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AllowRejection => (bool)this[nameof(AllowRejection)];

        /// <summary>
        /// How long (seconds) a client may keep a served image.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("3600")]
        public int ImageExpirationTime => (int)this[nameof(ImageExpirationTime)];

        /// <summary>
        /// Whether black-and-white page images are scaled so that they stay black and white.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool HandleImagesBitonal => (bool)this[nameof(HandleImagesBitonal)];

        /// <summary>
        /// How many served pages keep their image loaded; 0 keeps the last three documents instead.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public int LimitLoadedPageCount => (int)this[nameof(LimitLoadedPageCount)];
    }
}
