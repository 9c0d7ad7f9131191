/*
 * Written to settings.json by Configuration; defaults to false when that file is missing.
 */
namespace BriveVik.Static
{
    public class UserSettings
    {
        public bool? StartTrackingOnStartUp { get; set; }
    }
}
