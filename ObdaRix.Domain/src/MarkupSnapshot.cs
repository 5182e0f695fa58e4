using System.Collections.Immutable;
using System.Drawing;
using System.Linq;

namespace ObdaRix.Domain;

/// <summary>The whole document at one point: its marks in drawing order, and its crop.</summary>
public sealed record MarkupSnapshot(ImmutableArray<Mark> Marks, RectangleF Crop)
{
    /// <summary>The number a step mark shows.</summary>
    /// <remarks>A step is numbered by the steps before it only, which is what lets undo put a deleted number back in place.</remarks>
    public static int StepNumber(IEnumerable<Mark> marks, Mark step) =>
        1 + marks.TakeWhile(mark => mark.Id != step.Id).Count(mark => mark.Kind == MarkupTool.Steps);
}
