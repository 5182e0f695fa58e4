/*
 * Extends the IUIAutomation COM binding with six more methods, two of which take a timeout in
 * milliseconds.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace ObdaRix.Infrastructure.Input.Native;

[GeneratedComInterface]
[Guid("34723AFF-0C9D-49D0-9896-7AB52DF8CD8A")]
internal partial interface IUIAutomation2 : IUIAutomation
{
    /// <summary>
    /// Members fill vtable slots in declaration order after the inherited ones, so this order must
    /// stay.
    /// </summary>
    void AutoSetFocus();
    void SetAutoSetFocus();
    void ConnectionTimeout();
    void SetConnectionTimeout(uint milliseconds);
    void TransactionTimeout();
    void SetTransactionTimeout(uint milliseconds);
}
