namespace ObdaRix.Domain;

/// <summary>The undo/redo record of a markup document.</summary>
/// <remarks>
/// Each snapshot is the whole document, recorded before the change that will
/// replace it. Undo and redo are a handoff between the two stacks, which is what
/// makes them exact inverses. A change is recorded once, when it completes,
/// so a drag is one step however long it lasted.
/// </remarks>
public sealed class MarkupHistory
{
    /// <summary>
    /// Undo holds the states before each change, newest on top; redo holds the states undone,
    /// refilled only by Undo.
    /// </summary>
    private readonly Stack<MarkupSnapshot> undo = new();
    private readonly Stack<MarkupSnapshot> redo = new();

    public bool CanUndo => undo.Count > 0;
    public bool CanRedo => redo.Count > 0;

    /// <summary>Record the document as it was before a change; a new change spends the redoable half.</summary>
    public void Record(MarkupSnapshot before)
    {
        undo.Push(before);
        // A fresh change branches the history, so the states undone before it can no longer be
        // reached by redo.
        redo.Clear();
    }

    /// <summary>Step back, handing <paramref name="current"/> over for redo; null when there is nothing to undo.</summary>
    public MarkupSnapshot? Undo(MarkupSnapshot current) => Step(undo, redo, current);

    /// <summary>Step forward again, handing <paramref name="current"/> over for undo; null when there is nothing to redo.</summary>
    public MarkupSnapshot? Redo(MarkupSnapshot current) => Step(redo, undo, current);

    private static MarkupSnapshot? Step(Stack<MarkupSnapshot> from, Stack<MarkupSnapshot> to, MarkupSnapshot current)
    {
        // An empty stack leaves both stacks untouched, so an extra undo or redo press is harmless.
        if (!from.TryPop(out var snapshot))
            return null;
        // The document being left goes to the other stack, which is what lets the opposite step
        // return to it.
        to.Push(current);
        return snapshot;
    }
}
