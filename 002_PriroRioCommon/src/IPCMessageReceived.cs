/*
 * Declares a callback type that receives one inter-process message as a string.
 */
namespace PriroRio.Common
{
    public delegate void IPCMessageReceived(string message);
}
