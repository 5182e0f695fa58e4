using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// A finished recording: its file, whether it is a copy, and whether the recording fell back.
/// </summary>
public sealed record RecordingNotice(string File, bool IsCopy, bool FellBack)
{
}
