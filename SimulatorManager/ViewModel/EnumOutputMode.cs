/*
 * Lists the output channels that messages can be sent through, each pinned to a fixed integer from
 * 0 to 4.
 */
namespace SimulatorManager.ViewModel
{
    /// <summary>
    /// Output types .
    /// </summary>
    public enum EnumOutputMode
    {
        OUTPUTMODE_COMPORT = 0,
        OUTPUTMODE_TCPSOCKET = 1,
        OUTPUTMODE_UDPSOCKET = 2,
        OUTPUTMODE_DATAHUB = 3,
        OUTPUTMODE_NULL = 4
    }
}
