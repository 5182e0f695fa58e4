using System.Runtime.InteropServices;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// The video processor's calls, through the Direct3D 11 video device and context method tables
/// (d3d11.h order).
/// </summary>
internal sealed partial class AreaConverter
{
    // ID3D11VideoDevice.
    const int CreateProcessorSlot = 4, CreateInputViewSlot = 8, CreateOutputViewSlot = 9, CreateEnumeratorSlot = 10;
    // ID3D11VideoContext.
    const int OutputTargetRectSlot = 13, OutputBackgroundSlot = 14, OutputColourSpaceSlot = 15,
        StreamFrameFormatSlot = 27, StreamColourSpaceSlot = 28, StreamSourceRectSlot = 30,
        StreamDestRectSlot = 31, StreamAutoProcessingSlot = 37, BltSlot = 53;
    /// <summary>D3D11_VPIV_DIMENSION_TEXTURE2D and D3D11_VPOV_DIMENSION_TEXTURE2DARRAY.</summary>
    const uint InputTexture = 1, OutputTextureArray = 2;

    /// <summary>
    /// Sets up the conversion of <paramref name="source"/>, a part of surfaces of
    /// <paramref name="surface"/> size, to the <paramref name="output"/> picture.
    /// </summary>
    public unsafe AreaConverter(nint device, nint context, PixelSize surface, DesktopRect source, PixelSize output)
    {
        try
        {
            videoDevice = Direct3DDevices.Query(device, VideoDeviceId);
            videoContext = Direct3DDevices.Query(context, VideoContextId);
            var rate = new Rational((uint)RecordingPlan.MaxRate.FramesPerSecond, 1);
            var content = new ContentDesc
            {
                InputRate = rate,
                InputWidth = (uint)surface.Width,
                InputHeight = (uint)surface.Height,
                OutputRate = rate,
                OutputWidth = (uint)output.Width,
                OutputHeight = (uint)output.Height,
            };
            nint created;
            Check(((delegate* unmanaged[Stdcall]<nint, ContentDesc*, nint*, int>)Direct3DDevices.Slot(videoDevice, CreateEnumeratorSlot))(videoDevice, &content, &created));
            enumerator = created;
            Check(((delegate* unmanaged[Stdcall]<nint, nint, uint, nint*, int>)Direct3DDevices.Slot(videoDevice, CreateProcessorSlot))(videoDevice, enumerator, 0, &created));
            processor = created;

            // Full-range RGB in, BT.709 studio-range out, as the encoder expects; progressive, and
            // no enhancement of the driver's own.
            uint input = FullRangeRgb, coded = StudioBt709;
            ((delegate* unmanaged[Stdcall]<nint, nint, uint, uint*, void>)Direct3DDevices.Slot(videoContext, StreamColourSpaceSlot))(videoContext, processor, 0, &input);
            ((delegate* unmanaged[Stdcall]<nint, nint, uint*, void>)Direct3DDevices.Slot(videoContext, OutputColourSpaceSlot))(videoContext, processor, &coded);
            ((delegate* unmanaged[Stdcall]<nint, nint, uint, uint, void>)Direct3DDevices.Slot(videoContext, StreamFrameFormatSlot))(videoContext, processor, 0, 0);
            ((delegate* unmanaged[Stdcall]<nint, nint, uint, int, void>)Direct3DDevices.Slot(videoContext, StreamAutoProcessingSlot))(videoContext, processor, 0, 0);

            // The letterbox is black.
            var black = new Colour(0, 0, 0, 1);
            ((delegate* unmanaged[Stdcall]<nint, nint, int, Colour*, void>)Direct3DDevices.Slot(videoContext, OutputBackgroundSlot))(videoContext, processor, 0, &black);
            Rect from = Trimmed(surface, source);
            Rect to = Fitted(new PixelSize(from.Right - from.Left, from.Bottom - from.Top), output);
            var whole = new Rect(0, 0, output.Width, output.Height);
            ((delegate* unmanaged[Stdcall]<nint, nint, uint, int, Rect*, void>)Direct3DDevices.Slot(videoContext, StreamSourceRectSlot))(videoContext, processor, 0, 1, &from);
            ((delegate* unmanaged[Stdcall]<nint, nint, uint, int, Rect*, void>)Direct3DDevices.Slot(videoContext, StreamDestRectSlot))(videoContext, processor, 0, 1, &to);
            ((delegate* unmanaged[Stdcall]<nint, nint, int, Rect*, void>)Direct3DDevices.Slot(videoContext, OutputTargetRectSlot))(videoContext, processor, 1, &whole);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Draws the captured <paramref name="surface"/> texture into slice <paramref name="slice"/> of
    /// the encoder's <paramref name="encoder"/> texture.
    /// </summary>
    public unsafe void Convert(nint surface, nint encoder, uint slice)
    {
        var inputDesc = new InputViewDesc { Dimension = InputTexture };
        var outputDesc = new OutputViewDesc { Dimension = OutputTextureArray, First = slice, Count = 1 };
        nint input = 0, output = 0;
        try
        {
            Check(((delegate* unmanaged[Stdcall]<nint, nint, nint, InputViewDesc*, nint*, int>)Direct3DDevices.Slot(videoDevice, CreateInputViewSlot))(videoDevice, surface, enumerator, &inputDesc, &input));
            Check(((delegate* unmanaged[Stdcall]<nint, nint, nint, OutputViewDesc*, nint*, int>)Direct3DDevices.Slot(videoDevice, CreateOutputViewSlot))(videoDevice, encoder, enumerator, &outputDesc, &output));
            var stream = new Stream { Enable = 1, Input = input };
            Check(((delegate* unmanaged[Stdcall]<nint, nint, nint, uint, uint, Stream*, int>)Direct3DDevices.Slot(videoContext, BltSlot))(videoContext, processor, output, 0, 1, &stream));
        }
        finally
        {
            if (output != 0) Marshal.Release(output);
            if (input != 0) Marshal.Release(input);
        }
    }

    /// <summary>
    /// The source cut to what the surface holds: a window that shrank leaves less of it.
    /// Example: 0,0 to 1500,900 of a 1280x720 surface gives 0,0 to 1280,720.
    /// </summary>
    internal static Rect Trimmed(PixelSize surface, DesktopRect source) => new(
        Math.Clamp(source.X, 0, surface.Width), Math.Clamp(source.Y, 0, surface.Height),
        Math.Clamp(source.Right, 0, surface.Width), Math.Clamp(source.Bottom, 0, surface.Height));
}
