using System.Reflection;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Tests.Application;

/// <summary>Do-nothing stand-ins for the Application's ports.</summary>
internal static class Fakes
{
    /// <summary>A port whose members do nothing and answer the default.</summary>
    public static T Null<T>() where T : class => DispatchProxy.Create<T, NullPort>();

    public class NullPort : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method is { ReturnType: { IsValueType: true } type } && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }

    public sealed class Discovery : IDisplayDiscovery
    {
        public IDiscoveryListener? Listener { get; private set; }

        public IDisposable Start(IDiscoveryListener listener)
        {
            Listener = listener;
            return new Nothing();
        }
    }

    public sealed class Clock : IClock
    {
        public MonotonicInstant Now => new(0);
        public DateTimeOffset WallNow => DateTimeOffset.UnixEpoch;
        public IDisposable Schedule(TimeSpan delay, Action action) => new Nothing();
        public void Queue(IThreadPoolWorkItem work) => work.Execute();
    }

    public sealed class Links : ILinkFacts
    {
        public LinkFactsSnapshot Current => LinkFactsSnapshot.Empty;
        public IDisposable Watch(ILinkFactsListener listener) => new Nothing();
    }

    public sealed class Settings : ISettingsStore
    {
        private readonly Dictionary<string, object?> values = [];
        public T Read<T>(SettingKey<T> key) => values.TryGetValue(key.Name, out var value) ? (T)value! : key.Default;
        public void Write<T>(SettingKey<T> key, T value) => values[key.Name] = value;
        public void Remove(Func<string, bool> covers) { foreach (var name in values.Keys.Where(covers).ToList()) values.Remove(name); }
    }

    public sealed class SecureStore : ISecureStore
    {
        public SecureRead Read(string name) => SecureRead.Absent;
        public bool Write(string name, ReadOnlySpan<byte> value) => true;
        public void Delete(string name) { }
    }

    public sealed class KnownDisplays : IKnownDisplays
    {
        public IReadOnlyList<KnownDisplay> Load() => [];
        public void Save(KnownDisplay display) { }
        public void Forget(InstallationId display) { }
    }

    public sealed class Nothing : IDisposable
    {
        public void Dispose() { }
    }
}
