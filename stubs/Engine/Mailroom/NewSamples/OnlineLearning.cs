// Stand-in for the capture engine's online-learning marks (Galtarix.Mailroom.NewSamples, Galtarix.Mailroom.ClientLogic.NewSamples): the mark is kept in "<document file>.ol.json" beside the document.
using System.IO;
using Galtarix.Mailroom.ClientLogic.NewSamples;
using Newtonsoft.Json;

namespace Galtarix.Mailroom.ClientLogic.NewSamples
{
    /// <summary>Content of the mark file.</summary>
    public class OnlineLearningInfoDto
    {
        public string NtUser { get; set; }
        public bool Generic { get; set; }
        public bool Specific { get; set; }
        public bool Extraction { get; set; }
        public bool Classification { get; set; }
        public string Comment { get; set; } = string.Empty;

        internal static string MarkFile(string documentFile)
        {
            return documentFile + ".ol.json";
        }

        internal static OnlineLearningInfoDto Read(string documentFile)
        {
            string file = MarkFile(documentFile);
            return File.Exists(file) ? JsonConvert.DeserializeObject<OnlineLearningInfoDto>(File.ReadAllText(file)) : new OnlineLearningInfoDto();
        }
    }

    /// <summary>Writes the online-learning mark of a document file; marks not changed are kept.</summary>
    public class OnlineLearningInfoFile
    {
        readonly string documentFile;

        public OnlineLearningInfoDto OnlineLearningInfoDto { get; }

        public OnlineLearningInfoFile(string documentFile)
        {
            this.documentFile = documentFile;
            OnlineLearningInfoDto = OnlineLearningInfoDto.Read(documentFile);
        }

        /// <summary>Marks (or unmarks) the document for generic learning of extraction and/or classification.</summary>
        public void MarkForOnlineLearning(bool enabled, bool extraction, bool classification, string comment)
        {
            OnlineLearningInfoDto.Generic = enabled;
            OnlineLearningInfoDto.Extraction = extraction;
            OnlineLearningInfoDto.Classification = classification;
            OnlineLearningInfoDto.Comment = comment ?? string.Empty;
            Save();
        }

        /// <summary>Marks (or unmarks) the document for specific (project) learning.</summary>
        public void MarkForSpecificOnlineLearning(bool enabled)
        {
            OnlineLearningInfoDto.Specific = enabled;
            Save();
        }

        void Save()
        {
            File.WriteAllText(OnlineLearningInfoDto.MarkFile(documentFile), JsonConvert.SerializeObject(OnlineLearningInfoDto, Formatting.Indented));
        }
    }
}

namespace Galtarix.Mailroom.NewSamples
{
    /// <summary>Reads the online-learning mark of a document file (nothing marked when there is no mark file).</summary>
    public class OnlineLearningInfo
    {
        readonly OnlineLearningInfoDto mark;

        public OnlineLearningInfo(string documentFile)
        {
            mark = OnlineLearningInfoDto.Read(documentFile);
        }

        public bool OLClassification
        {
            get { return mark.Classification; }
        }

        public bool OLExtraction
        {
            get { return mark.Extraction; }
        }

        public string OLComment
        {
            get { return mark.Comment ?? string.Empty; }
        }

        public bool IsFileMarkedForOnlineLearningGeneric()
        {
            return mark.Generic;
        }

        public bool IsFileMarkedForOnlineLearningSpecific()
        {
            return mark.Specific;
        }
    }
}
