using System.Security;
using Microsoft.Win32;
using ObdaRix.Application;

namespace ObdaRix.App;

/// <summary>This PC's maker and model, as its firmware gives them to Windows.</summary>
internal sealed class ComputerHardware : IComputerHardware
{
    private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";

    /// <summary>For example "LENOVO 20XW00A1US"; empty when the firmware names neither.</summary>
    public string Model()
    {
        try
        {
            using var bios = Registry.LocalMachine.OpenSubKey(BiosKey);

            return $"{bios?.GetValue("SystemManufacturer") as string} {bios?.GetValue("SystemProductName") as string}".Trim();
        }
        catch (Exception failure) when (failure is SecurityException or UnauthorizedAccessException or IOException)
        {
            return "";
        }
    }
}
