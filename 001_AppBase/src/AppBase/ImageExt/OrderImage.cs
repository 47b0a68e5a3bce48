/*
 * Declares OrderImage, an internal class with no members.
 */
namespace AppBase.ImageExt
{
    class OrderImage
    {
    }
}
