using System.Media;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>The sound Windows itself plays where a key or a request does nothing: the default beep.</summary>
public sealed class ErrorSound : IErrorSound
{
    public void Play() => SystemSounds.Beep.Play();
}
