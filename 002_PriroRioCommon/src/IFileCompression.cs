/*
 * Contract for extracting a compressed file into a target directory.
 */
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("ZIP")]
    public interface IFileCompression
    {
        void Uncompress(string file, string directory);
    }
}
