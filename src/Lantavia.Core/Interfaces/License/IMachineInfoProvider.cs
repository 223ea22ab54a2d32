/*
 * Supplies a hardware identifier string for the current machine.
 */
namespace Lantavia.Core.Interfaces.License
{
    public interface IMachineInfoProvider
    {
        string GetMachineHardwareId();
    }
}
