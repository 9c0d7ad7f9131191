/*
 * JSON body of the start and stop posts; CategoryId is always sent, as zero by default.
 */
namespace BriveVik.Model.Rest
{
    public class TimeEntryRequest
    {
        public int CategoryId { get; set; }

        public int? ProjectId { get; set; }

        public string Description { get; set; }

        public int? TimeEntryId { get; set; }
    }
}
