using System.Collections.Specialized;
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

        /// <summary>
        /// Whether operators may add, change and delete annotations.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AllowAnnotations => (bool)this[nameof(AllowAnnotations)];

        /// <summary>
        /// Whether the client offers its add command.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AllowAddCommand => (bool)this[nameof(AllowAddCommand)];

        /// <summary>
        /// Whether the client offers its delete command.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AllowDeleteCommand => (bool)this[nameof(AllowDeleteCommand)];

        /// <summary>
        /// Whether the client offers its copy command.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool AllowCopyCommand => (bool)this[nameof(AllowCopyCommand)];

        /// <summary>
        /// The notes an operator picks from when rejecting a document.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><string>Image unreadable</string><string>Wrong document type</string></ArrayOfString>")]
        public StringCollection RejectionNotes => (StringCollection)this[nameof(RejectionNotes)];
    }
}
