/*
 * Holds a title and a description string for one error entry, with no behaviour of its own.
 */
namespace Minolin.Talrilia.Face.IPC
{
    public class ErrorItemViewModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
