using System.Text.Json.Serialization;

namespace ObdaRix.Domain;

/// <summary>The number of a workspace, from 1 to <see cref="Count" />.</summary>
/// <remarks>
/// The key that switches to a workspace follows from its number, in
/// <see cref="ShortcutKeys" />.
/// </remarks>
[JsonConverter(typeof(WorkspaceNumberConverter))]
public readonly record struct WorkspaceNumber
{
    /// <summary>How many workspaces there are.</summary>
    public const int Count = 9;

    /// <summary>
    /// Private so every value comes from All or Of and stays within 1 to Count.
    /// </summary>
    private WorkspaceNumber(int value) => Value = value;

    /// <summary>
    /// Every workspace number, in order.
    /// </summary>
    public static IReadOnlyList<WorkspaceNumber> All { get; } =
        [.. Enumerable.Range(1, Count)
            .Select(value => new WorkspaceNumber(value))];

    /// <summary>The workspace numbered <paramref name="value" />.</summary>
    /// <param name="value">Any whole number; outside 1 to <see cref="Count" /> gives <c>null</c>.</param>
    public static WorkspaceNumber? Of(int value) => value is >= 1 and <= Count
        ? new(value)
        : null;

    /// <summary>The number, from 1.</summary>
    public int Value { get; }

}
