using InstallationId = ObdaRix.Domain.InstallationId;

namespace ObdaRix.Presentation;

// The video tool's two trials, grouped as one value.
public sealed record ToolTrials(
    Action<InstallationId> PictureInPicture,
    Action<InstallationId> Control);
