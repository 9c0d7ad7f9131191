namespace BriveVik.Model.Rest
{
    public class ProjectResponse
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Not sent by the server: StopwatchViewModel fills it for display.
        /// </summary>
        public string CustomerName { get; set; }
    }
}
