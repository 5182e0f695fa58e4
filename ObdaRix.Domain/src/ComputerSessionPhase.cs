namespace ObdaRix.Domain;

/// <summary>
/// Представляет фазу сессии компьютера
/// </summary>
public abstract record ComputerSessionPhase
{
    /// <summary>
    /// The private constructor limits derivation to the nested records, so the phase set stays
    /// closed and pattern matches over it can list every case.
    /// </summary>
    private ComputerSessionPhase()
    {
    }

    /// <summary>
    /// Every phase except Idle counts as trying, including WaitingForWake and NotAnswering.
    /// </summary>
    public bool IsTrying => this is not Idle;
    
    public bool IsConnected => this is Connected;

    /// <summary>
    /// WaitingForWake and NotAnswering count as trying but not busy.
    /// </summary>
    public bool IsBusy => this is Searching or Connecting or Reconnecting;

    /// <summary>
    /// Non-null only for Idle whose reason is Ended; any other phase or idle reason yields null.
    /// </summary>
    public SessionEndCause? LastEndCause => (this as Idle)?.Reason is IdleReason.Ended ended ? ended.Cause : null;
    
    /// <summary>
    /// Сессия в покое
    /// </summary>
    /// <param name="Reason">Причина простоя</param>
    public sealed record Idle(IdleReason Reason) : ComputerSessionPhase;
    
    /// <summary>
    /// Первичный поиск устройства
    /// </summary>
    public sealed record Searching : ComputerSessionPhase;
    
    /// <summary>
    /// Подключение к устройству
    /// </summary>
    /// <param name="Step">Текущий шаг алгоритма</param>
    public sealed record Connecting(ConnectingStep Step) : ComputerSessionPhase;
    
    /// <summary>
    /// Мы подключены к устройству
    /// </summary>
    /// <param name="Details">Детали подключения</param>
    public sealed record Connected(ConnectedDetails Details) : ComputerSessionPhase;

    /// <summary>
    /// Подключение к устройству прервали, но мы его ищем
    /// </summary>
    public sealed record Reconnecting : ComputerSessionPhase;

    public sealed record WaitingForWake : ComputerSessionPhase;

    public sealed record NotAnswering(NotAnsweringDetails Details) : ComputerSessionPhase;
}
