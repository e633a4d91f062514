/*
 * Holds one validation error, a title and a description, which SettingsWindow lists when its rules
 * fail.
 */
namespace Minolin.Face.App
{
    public class ErrorItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
