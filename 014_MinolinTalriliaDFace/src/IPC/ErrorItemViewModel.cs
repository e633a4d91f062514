/*
 * Plain holder pairing an error's title with its description text.
 */
namespace Minolin.Talrilia.DFace.IPC
{
    public class ErrorItemViewModel
    {
        public string Title { get; set; }

        public string Description { get; set; }
    }
}
