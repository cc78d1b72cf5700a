using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Document members that work through the document's batch.
    /// </summary>
    public partial class Document
    {
        public void LoadData(Batch batch)
        {
            LoadData(batch.Project);
        }

        /// <summary>
        /// The masked areas of the document class's validation form; null when there are none.
        /// </summary>
        public CscMaskedAreas GetMaskedAreas(Batch batch)
        {
            return GetMaskingSettings(batch)?.MaskedAreas;
        }

        /// <summary>
        /// The masking of the document class's validation form; null when nothing is masked.
        /// </summary>
        public CscMaskingSettings GetMaskingSettings(Batch batch)
        {
            CscMaskingSettings settings = batch.Project.GetClassByNameWithoutException(DocClassName)?.Layout.MaskingSettings;
            return settings != null && settings.MaskedAreas.Count > 0 ? settings : null;
        }
    }
}
