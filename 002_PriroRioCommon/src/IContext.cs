namespace PriroRio.Common
{
    /// <summary>
    /// What the legacy launcher needs to know of the installed update service.
    /// </summary>
    public interface IContext
    {
        string RegisteredUpdateServiceExe { get; }
    }
}
