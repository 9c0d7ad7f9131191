/*
 * One row of the timeEntry list, with category and project given by name; a missing end time
 * deserializes as a null EndDateTime.
 */
using System;

namespace BriveVik.Model.Rest
{
    public class TimeEntryResponse
    {
        public int? Id { get; set; }

        public string CategoryName { get; set; }

        public string ProjectName { get; set; }

        public string Description { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }
    }
}
