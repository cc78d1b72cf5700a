using System.Collections.Generic;
using System.IO;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services.Properties;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// The Correction module's field operations on the session's open batch.
    /// </summary>
    public class CorrectionService : ICorrectionService
    {
        private static BackendLoginToken Token => BatchService.LoginToken;

        private static BatchCorrection Opened(string batchId) => BatchService.OpenedBatch<BatchCorrection>(batchId);

        /// <summary>
        /// A PNG; Imaging.GetImageStream rewinds it and sets the reply's content type and cache time.
        /// </summary>
        public Stream GetFieldSnippet(string batchID, string docID, string fieldID)
        {
            string sourceFilename;
            return Opened(batchID).GetFieldSnippet(Token, docID, fieldID, Settings.Default.ImageExpirationTime, out sourceFilename);
        }

        public List<FieldDataCorrection> GetCorrectionFields(string batchID, int startIndex, int endIndex)
        {
            return Opened(batchID).GetCorrectionFields(startIndex, endIndex);
        }

        public void SetCorrectionFields(string batchID, List<FieldDataCorrection> changedFields)
        {
            Opened(batchID).SetCorrectionFields(Token, changedFields);
        }
    }
}
