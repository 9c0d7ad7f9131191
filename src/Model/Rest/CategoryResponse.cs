/*
 * One item of the category list, read from the JSON answer.
 */
namespace BriveVik.Model.Rest
{
    public class CategoryResponse
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public bool Stopable { get; set; }
    }
}
