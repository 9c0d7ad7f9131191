/*
 * A customer from the customer list, with its projects nested as a JSON array.
 */
using System.Collections.Generic;

namespace BriveVik.Model.Rest
{
    public class CustomerResponse
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public List<ProjectResponse> Projects { get; set; }
    }
}
