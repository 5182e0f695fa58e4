/*
 * Outcome of a secure read; Found carries the bytes, while Absent and Unreadable carry none.
 */
namespace ObdaRix.Application;

public readonly record struct SecureRead(SecureReadStatus Status, byte[]? Value)
{
    public static SecureRead Absent { get; } = new(SecureReadStatus.Absent, null);

    public static SecureRead Unreadable { get; } = new(SecureReadStatus.Unreadable, null);

    public static SecureRead Found(byte[] value) => new(SecureReadStatus.Found, value);
}
