using System.Security.Cryptography;
using System.Text;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// The app's secure store: one file per record in a folder of its own, each sealed with the Windows
/// data protection API for the current user, so another account or another PC cannot open it.
/// </summary>
public sealed class ProtectedFileStore(string folder, ILog log) : ISecureStore
{
    public SecureRead Read(string name)
    {
        byte[] sealedBytes;
        try
        {
            if (!File.Exists(PathOf(name)))
            {
                return SecureRead.Absent;
            }

            sealedBytes = File.ReadAllBytes(PathOf(name));
        }
        catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
        {
            log.Write(LogLevel.Warning, "secure", $"The record {name} could not be read ({fault.GetType().Name})");
            return SecureRead.Unreadable;
        }

        try
        {
            return SecureRead.Found(ProtectedData.Unprotect(sealedBytes, Entropy(name), DataProtectionScope.CurrentUser));
        }
        catch (CryptographicException)
        {
            // Sealed by another Windows account, or damaged: there, but nothing this user can open.
            return SecureRead.Unreadable;
        }
    }

    public bool Write(string name, ReadOnlySpan<byte> value)
    {
        try
        {
            AtomicFile.Write(PathOf(name), ProtectedData.Protect(value.ToArray(), Entropy(name), DataProtectionScope.CurrentUser));
            return true;
        }
        catch (Exception fault) when (fault is IOException or UnauthorizedAccessException or CryptographicException)
        {
            log.Write(LogLevel.Error, "secure", $"The record {name} could not be written ({fault.GetType().Name})");
            return false;
        }
    }

    public void Delete(string name)
    {
        try
        {
            File.Delete(PathOf(name));
        }
        catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
        {
            log.Write(LogLevel.Error, "secure", $"The record {name} could not be deleted ({fault.GetType().Name})");
        }
    }

    private string PathOf(string name) => Path.Combine(folder, name + ".bin");

    /// <summary>The record's name is sealed in with it, so one record's file cannot stand in for another's.</summary>
    private static byte[] Entropy(string name) => Encoding.UTF8.GetBytes(name);
}
