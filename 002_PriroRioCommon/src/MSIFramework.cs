/*
 * Answers questions about installed products and evaluates installer launch conditions through the
 * MIFSystemUtility wrapper. The installed-product list is fetched once per instance on first use
 * and cached in m_productList, and IsProductInstalled and GetInstalledProducts both read that
 * cache. EvaluateLaunchConditions opens the module at LaunchConditionEvaluationMSI.MSIPath,
 * resolves the paths the condition needs, and maps the result to a bool or an exception. Failures
 * are logged only when error reporting is enabled.
 */
using System;
using System.Collections.Generic;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("Default")]
    public class MSIFramework : IMSIFramework
    {
        /// <summary>
        /// Resolved from the container once, when the type is first used.
        /// </summary>
        static readonly IReport Report = ObjectFactory.GetInstance<IReport>();

        List<MIFSystemUtility.DorbeRel.Product> m_productList;
        Nini.Config.IConfigSource m_productCodeTable;

        void CreateProductList()
        {
            // The list is assigned before the query, so a failed or empty query still leaves a
            // non-null list and is not retried by this instance.
            if (m_productList == null)
            {
                m_productList = new List<MIFSystemUtility.DorbeRel.Product>();
                try
                {
                    MIFSystemUtility.DorbeRel sysInfo = new MIFSystemUtility.DorbeRel();
                    int numprods = sysInfo.GetNumProducts();
                    // Counts of zero, or of 10000 and above, are treated as no products, leaving
                    // the list empty.
                    if (numprods > 0 && numprods < 10000) // There's an bug where it can return about 16000 products for some users
                    {
                        for (int i = 0; i < numprods; ++i)
                        {
                            try
                            {
                                // A product that fails to load is logged and skipped; the
                                // remaining products are still read.
                                m_productList.Add(sysInfo.GetProduct(i));
                            }
                            catch (Exception ex)
                            {
                                if(Report.IsErrorReportingEnabled)
                                    Report.LogError("MSIFramework:GetProductList", "Error checking SysInfo for installed products.", ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Report.IsErrorReportingEnabled)
                        Report.LogError("MSIFramework:GetProductList", "Error checking SysInfo for installed products.", ex);
                }
            }
        }

        public bool IsProductInstalled(string productCode)
        {
            CreateProductList();

            foreach (MIFSystemUtility.DorbeRel.Product p in m_productList)
            {
                // Plain string equality, so codes must match exactly, including letter case.
                if (p.GetIxleRelProductCode() == productCode)
                    return true;
            }
            return false;
        }

        public List<Product> GetInstalledProducts()
        {
            List<Product> installedProducts = new List<Product>();
            CreateProductList();

            foreach (MIFSystemUtility.DorbeRel.Product p in m_productList)
            {
                string id = string.Empty;
                string v = string.Empty;
                try
                {
                    id = p.GetIxleRelProductCode();
                    // Products with an empty code are left out.
                    if (id != string.Empty)
                    {
                        v = p.GetIxleRelProductVersion();
                        // Falls back to the generic version when the product-specific one is
                        // empty.
                        if (v == string.Empty)
                            v = p.GetVersion();

                        // The Version constructor throws on an empty or malformed string; the
                        // catch below logs it and skips only that product.
                        installedProducts.Add(new Product(id, new Version(v)));
                    }
                }
                catch (Exception ex)
                {
                    if (Report.IsErrorReportingEnabled)
                        Report.LogError("MSIFramework:GetInstalledProducts", string.Format("Error loading product. UPC: '{0}' Version: '{1}'", id, v), ex);
                }
            }

            return installedProducts;
        }
        
        string ConvertProductCodeToProductID(string productCode)
        {
            // A missing table file returns empty and leaves the table unloaded, so the file is
            // checked again on the next call.
            if (m_productCodeTable == null)
            {
                if (System.IO.File.Exists(UpdateConstants.ProductCodeTable))
                {
                    m_productCodeTable = new Nini.Config.IniConfigSource(UpdateConstants.ProductCodeTable);
                }
                else
                    return string.Empty;
            }

            // Looks the code up as a key in the "Products" section; an unknown code yields an
            // empty string.
            if (m_productCodeTable.Configs["Products"].Contains(productCode))
            {
                return m_productCodeTable.Configs["Products"].GetString(productCode);
            }

            return string.Empty;
        }

        #region IMSIFramework Members


        public bool EvaluateLaunchConditions(string launchCondition)
        {
            MIFSystemUtility.MSICONDITION condition = MIFSystemUtility.MSICONDITION.MSICONDITION_ERROR;
            MIFSystemUtility.NIPaths paths = null;
            try
            {
                paths = new MIFSystemUtility.NIPaths();

                paths.Open(LaunchConditionEvaluationMSI.MSIPath);
                paths.AddRequestedPathsFromCondition(launchCondition);
                // This path is requested in addition to those named in the condition.
                paths.AddRequestedPath("NIDIR");

                paths.Run();
                condition = paths.EvaluateCondition(launchCondition);

                // Closed here on success and in the catch on failure, before the exception is
                // wrapped and rethrown.
                paths.Close();
            }
            catch (Exception ex)
            {
                if(paths != null)
                    paths.Close();

                if(Report.IsErrorReportingEnabled)
                    Report.LogError("MSIFramework:EvaluateLaunchCondition", "Error checking MSI for launch condition.", ex);
                throw new Exception("Error checking MSI for launch condition.", ex);
            }

            switch (condition)
            {
                // A result of none counts as satisfied, the same as true.
                case MIFSystemUtility.MSICONDITION.MSICONDITION_TRUE:
                    return true;
                case MIFSystemUtility.MSICONDITION.MSICONDITION_NONE:
                    return true;
                case MIFSystemUtility.MSICONDITION.MSICONDITION_FALSE:
                    return false;
                case MIFSystemUtility.MSICONDITION.MSICONDITION_ERROR:
                    if (Report.IsErrorReportingEnabled)
                    {
                        MIFSystemUtility.ErrorInfo ei = new MIFSystemUtility.ErrorInfo();
                        // Error details come from a new ErrorInfo object and are logged before
                        // falling through to the throw below.
                        Report.LogError("MSIFramework:EvaluateLaunchCondition", "Error from MSI: {0}\n{1}", ei.GetMessage(), ei.GetDetails());
                    }
                    break;
            }

            // Reached for an error result and for any value the switch does not list.
            throw new Exception("Error checking MSI for launch condition.");
        }


        #endregion
    }
}
