/*
 * Result codes a terminal transaction reports, read from the JSON by name.
 */
namespace Clients.NGenius.Enums
{
    public enum ResultCode
    {
        Ok,
        Declined
    }
}
