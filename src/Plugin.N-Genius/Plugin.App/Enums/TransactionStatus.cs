/*
 * States of a terminal transaction, from new through success, failure or cancelling.
 */
namespace Plugin.App.Enums
{
    public enum TransactionStatus
    {
        New,
        Process,
        Update,
        Success,
        FailedProcess,
        FailedProcessNext,
        Failed,
        Canceling
    }
}
