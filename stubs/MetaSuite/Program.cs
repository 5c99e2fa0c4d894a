/*
 * STAND-IN for the installer engine (MetaSuite), which cannot be had here:
 *
 *   mono build/MetaSuite.exe suiteDefinition.xml [/quiet]
 *
 * It installs each distribution of the suite definition by recording the products that the
 * updateinfo file of its input root names (through nidist.id) at their new version in the
 * installed-products file of the MIFSystemUtility stand-in (PRIRORIO_INSTALLED_PRODUCTS, default
 * InstalledProducts.txt beside this program). It exits with 0, or with 1 when a distribution names
 * no product it can install (an exit code here holds 8 bits, so no installer code such as 1603).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PriroRio.Common;

namespace MetaSuite
{
    static class Program
    {
        const int Success = 0;
        const int Failure = 1;

        static int Main(string[] args)
        {
            List<string> lines = InstalledProducts.Read();
            XmlDocument suite = new XmlDocument();
            suite.Load(args[0]);
            int result = Success;
            foreach (XmlNode distribution in suite.SelectNodes("/suiteDefinition/distribution"))
            {
                XmlNode name = distribution.SelectSingleNode("name");
                try
                {
                    foreach (XmlNode root in distribution.SelectNodes("inputRoot"))
                    {
                        XmlDocument info = new XmlDocument();
                        info.Load(InstallerInformation.GetUpdateInfoXml(root.InnerText));
                        List<UpdateInfoUpdateProduct> installs = new UpdateInfo(info["updateInfo"]).UpdateProducts;
                        if (installs.Count == 0)
                            throw new InvalidDataException("No product to install in " + root.InnerText);
                        foreach (UpdateInfoUpdateProduct product in installs)
                            InstalledProducts.Record(lines, product.Code, product.Version, name == null ? product.Code : name.InnerText);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    result = Failure;
                }
            }
            InstalledProducts.Write(lines);
            return result;
        }
    }

    /// <summary>
    /// The installed-products file of the MIFSystemUtility stand-in.
    /// </summary>
    public static class InstalledProducts
    {
        private static string FilePath
        {
            get
            {
                string products = Environment.GetEnvironmentVariable("PRIRORIO_INSTALLED_PRODUCTS");
                return String.IsNullOrEmpty(products) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstalledProducts.txt") : products;
            }
        }

        public static List<string> Read()
        {
            return new List<string>(File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0]);
        }

        public static void Write(List<string> lines)
        {
            File.WriteAllLines(FilePath, lines.ToArray());
        }

        /// <summary>
        /// Sets the product's version, or adds the product:
        /// productCode | version | name | updateProductCode | updateProductVersion
        /// </summary>
        public static void Record(List<string> lines, string code, string version, string name)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string[] fields = lines[i].Split('|');
                if (fields.Length == 5 && fields[3].Trim() == code)
                {
                    fields[1] = fields[4] = " " + version + " ";
                    lines[i] = String.Join("|", fields);
                    return;
                }
            }
            lines.Add(String.Join(" | ", new[] { code, version, name, code, version }));
        }
    }
}
