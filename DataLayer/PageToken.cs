namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Where a page id points to: the document and the page's index in it.
    /// </summary>
    public class PageToken
    {
        public string DocId { get; }

        public int PageIndex { get; }

        public PageToken(string docId, int pageIndex)
        {
            DocId = docId;
            PageIndex = pageIndex;
        }
    }
}
