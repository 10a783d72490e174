/*
 * Declares an empty internal model class with no members.
 */
namespace iikoServiceControl.Models
{
    class HtmlDocument
    {
    }
}
