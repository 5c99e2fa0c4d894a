using System;

namespace PriroRio.Common
{
    /// <summary>
    /// Custom attribute to attach to plugins,  so that we can later
    /// check the requested version of the plugin when loading and make
    /// sure we are not out of date.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class UpdatePluginVersionAttribute : Attribute
    {
        private readonly string _version;

        /// <summary>
        /// Constructor to the Plugin Version Attribute.
        /// </summary>
        /// <param name="version"></param>
        public UpdatePluginVersionAttribute(string version)
        {
            _version = version;
        }

        /// <summary>
        /// The plugin version to retrieve.
        /// </summary>
        public virtual string Version
        {
            get
            {
                return _version;
            }
        }
    }
}
