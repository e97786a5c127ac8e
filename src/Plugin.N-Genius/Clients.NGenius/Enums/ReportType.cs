/*
 * Names the single report kind the client can request, sent in the path as report/Z.
 */
namespace Clients.NGenius.Enums
{
    public enum ReportType
    {
        Z
    }
}
