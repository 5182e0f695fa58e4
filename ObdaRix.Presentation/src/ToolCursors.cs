using Microsoft.UI.Input;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
///     The cursor over the board for each markup tool, made once per tool and cursor size and
///     reused after that.
/// </summary>
internal sealed partial class ToolCursors : IDisposable
{
    /// <summary>
    /// Position of CreateFromHCursor in the native interop statics table.
    /// </summary>
    private const int CreateFromHCursorSlot = 6;

    private static readonly Guid StaticsInterop = new("ac6f5065-90c4-46ce-beb7-05e138e54117");

    private IPointerCursors native;

    private readonly Dictionary<(MarkupTool Tool, int Side), InputCursor> cursors;

    /// <summary>The cursor handles drawn here, which nothing else releases.</summary>
    private readonly List<nint> made;

    public ToolCursors(IPointerCursors native)
    {
        this.native = native;
        cursors     = [];
        made        = [];
    }

    /// <summary>
    ///     The board's cursor for a tool, at the current cursor size.
    /// </summary>
    public InputCursor For(MarkupTool tool)
    {
        // The size is read on every call, so a change in cursor size makes and caches a new cursor
        // instead of reusing one drawn at the old size.
        int side = native.Side();

        // Cursors are keyed by tool and size together, so the same tool can have several cached
        // cursors at different sizes.
        if (cursors.TryGetValue((tool, side), out InputCursor? cached))
        {
            return cached;
        }

        ToolCursorLook look = ToolCursorLook.For(tool);

        InputCursor cursor = look.Kind switch
                             {
                                 CursorKind.Arrow => InputSystemCursor.Create(InputSystemCursorShape.Arrow),

                                 CursorKind.IBeam => InputSystemCursor.Create(InputSystemCursorShape.IBeam),
                                 _ => Drawn(look, side)
                                      ?? InputSystemCursor.Create(InputSystemCursorShape.Cross)
                             };

        cursors[(tool, side)] = cursor;

        return cursor;
    }

    /// <summary>
    ///     Releases the cursors made and destroys the cursor handles drawn for them.
    /// </summary>
    public void Dispose()
    {
        foreach (InputCursor cursor in cursors.Values)
        {
            // Each cursor is disposed before its handle is destroyed, so no wrapper outlives the
            // handle it refers to.
            cursor.Dispose();
        }

        cursors.Clear();

        foreach (nint handle in made)
        {
            native.Destroy(handle);
        }

        made.Clear();
    }

    /// <summary>
    ///     A drawn cursor for a look at the given size, or null when the handle could not be made
    ///     or wrapped.
    /// </summary>
    private InputCursor? Drawn(ToolCursorLook look, int side)
    {
        // Art is designed on a 32-pixel grid; for example, a 48-pixel cursor gives a scale of 1.5.
        double scale = side / 32d;

        (int hotX, int hotY) = ToolCursorLook.HotSpot(look, side, scale);

        nint handle = native.Create(CursorArt.Draw(look, side, scale), side, hotX, hotY);

        if (handle == 0)
        {
            return null;
        }

        InputCursor? cursor = Wrap(handle);

        if (cursor is not null)
        {
            // The handle is recorded only once it is wrapped, so Dispose destroys only handles
            // that a live cursor uses.
            made.Add(handle);

            return cursor;
        }

        // The wrapping failed, so no cursor owns this handle and it is destroyed here to avoid
        // leaking it.
        native.Destroy(handle);

        return null;
    }
}
