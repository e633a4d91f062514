/*
 * Holds the settable element names and prefixes for a list container and its items, plus a
 * read-only full name for each.
 */
namespace Solmevel.Serialization
{
    internal interface IListSpecific
    {
        string ListContainerElementName { get; set; }

        string ListContainerPrefix { get; set; }

        string ListContainerFullName { get; }

        string ItemElementName { get; set; }

        string ItemPrefix { get; set; }

        string ItemFullName { get; }
    }
}
