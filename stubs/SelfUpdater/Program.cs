/*
 * STAND-IN for the update service's self-updater, which cannot be had here:
 *
 *   mono build/SelfUpdater.exe /check | /updateUpdateService | /updateUpdateServiceSilent
 *
 * It asks the update server (through the update server stand-in) for a live update of the update
 * service's own product code that is newer than the installed service, as the installed-products
 * file records it (or, unrecorded, the service's own version). /check exits with 1 when there is
 * one and 0 otherwise; the two update switches install it by recording its version in the
 * installed-products file.
 */
using System;
using System.Xml;
using PriroRio.Common;
using StructureMap;

namespace SelfUpdater
{
    static class Program
    {
        static int Main(string[] args)
        {
            ObjectFactory.Initialize(x => x.Scan(s => s.AssemblyContainingType<UpdateConstants>()));

            Version installed = UpdateConstants.UpdateServiceVersion;
            foreach (Product product in ObjectFactory.GetInstance<IMSIFramework>().GetInstalledProducts())
            {
                if (product.Code == UpdateConstants.UpdateServiceUPC)
                    installed = product.Version;
            }

            Version newest = NewestServiceUpdate(installed);
            if (args.Length > 0 && args[0] == "/check")
                return newest == null ? 0 : 1;

            if (newest != null)
            {
                var lines = MetaSuite.InstalledProducts.Read();
                MetaSuite.InstalledProducts.Record(lines, UpdateConstants.UpdateServiceUPC, newest.ToString(), UpdateConstants.UpdateServicePipelineName);
                MetaSuite.InstalledProducts.Write(lines);
            }
            return 0;
        }

        /// <summary>The newest live update of the update service newer than installed, or null.</summary>
        static Version NewestServiceUpdate(Version installed)
        {
            IWebPipeline pipeline = ObjectFactory.GetInstance<IWebPipeline>();
            pipeline.ResetPipeline();
            pipeline.QueryOpenGroup(WsContentQueryType.WsContentQuery_And);
            pipeline.QueryAddTerm("contentType", "UPDATE");
            pipeline.QueryAddTerm("status", "live");
            pipeline.QueryAddTerm("updateProductCode", UpdateConstants.UpdateServiceUPC);
            pipeline.QueryAddText("updateProductVersion", installed.ToString(), false, WsCompareType.WsCompareType_GreaterThan);
            pipeline.QueryCloseGroup();
            pipeline.QuerySubmit(100, 0);
            while (!pipeline.QueryCheck(100))
            {
            }

            XmlDocument answer = new XmlDocument();
            answer.LoadXml(pipeline.QueryResult());
            Version newest = null;
            foreach (XmlNode version in answer.SelectNodes("/packet/body/update/plugin/updateProductVersion"))
            {
                Version offered = new Version(version.InnerText);
                if (newest == null || offered > newest)
                    newest = offered;
            }
            return newest;
        }
    }
}
