/*
 * Transaction kinds, written into and read from the terminal's JSON by name.
 */
namespace Clients.NGenius.Enums
{
    public enum TransactionType
    {
        SALE,
        REFUND,
        VOIDORREFUND
    }
}
