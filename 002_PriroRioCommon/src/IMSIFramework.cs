/*
 * Contract for checking whether a product code is installed, listing installed products, and
 * evaluating a launch-condition string to a boolean.
 */
using System.Collections.Generic;
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface IMSIFramework
    {
        bool IsProductInstalled(string productCode);
        List<Product> GetInstalledProducts();
        bool EvaluateLaunchConditions(string launchCondition);
    }
}
