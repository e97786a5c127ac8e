/*
 * The two operations on external data: adding and removing.
 */
namespace Plugin.App.Enums
{
    public enum ExternalDataOperation
    {
        Add,
        Remove
    }
}
