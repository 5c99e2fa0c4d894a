namespace PriroRio.Common
{
    /// <summary>
    /// Reads the installed update service from the registry, as UpdateConstants does.
    /// </summary>
    public class Context : IContext
    {
        private readonly IRegistryUtils regUtils;

        public Context(IRegistryUtils regUtils)
        {
            this.regUtils = regUtils;
        }

        public string RegisteredUpdateServiceExe
        {
            get { return regUtils.GetRegistryKey(true, "UpdateServiceExe", null); }
        }
    }
}
