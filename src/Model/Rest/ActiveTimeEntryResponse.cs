using System;

namespace BriveVik.Model.Rest
{
    /// <summary>
    /// The running entry; every member is empty when none runs.
    /// </summary>
    public class ActiveTimeEntryResponse
    {
        public int? Id { get; set; }

        public int? CategoryId { get; set; }

        public int? ProjectId { get; set; }

        public string Description { get; set; }

        public DateTime StartDateTime { get; set; }
    }
}
