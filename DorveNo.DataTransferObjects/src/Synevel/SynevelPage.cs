namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    /// <summary>
    /// Paging of a list: the zero-based number of this page and the number of pages.
    /// </summary>
    public class SynevelPage
    {
        public int number { get; set; }
        public int totalPages { get; set; }
    }
}
