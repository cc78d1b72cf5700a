// Stand-in for the capture engine's lookup button settings (Galtarix.Mailroom.Common.DataLayer): search mode and field mapping.
using System.Collections.Generic;
using Galtarix.Cascade.Project;

namespace Galtarix.Mailroom.Common.DataLayer
{
    /// <summary>
    /// One mapping of a lookup button: a result column goes into a document field; InitValue marks the
    /// fields whose values start an immediate search.
    /// </summary>
    internal class FieldMapping
    {
        public string Column;
        public string Field;
        public bool InitValue;
    }

    public class SettingsBase
    {
        public CscValidationButtonSearchMode SearchMode { get; set; }

        internal List<FieldMapping> Mappings { get; } = new List<FieldMapping>();

        public virtual void Init(CscValidationButton button, bool readMappings)
        {
            SearchMode = button.SearchMode;
            Mappings.Clear();
            for (int i = 0; readMappings && i < button.MappingCount(); i++)
            {
                var mapping = new FieldMapping();
                button.GetMapping(i, out mapping.Column, out mapping.Field, out mapping.InitValue);
                Mappings.Add(mapping);
            }
        }
    }

    public class SettingsLocatorAlternatives : SettingsBase
    {
    }
}
