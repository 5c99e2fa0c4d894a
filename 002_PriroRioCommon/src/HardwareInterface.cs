/*
 * Tells whether a device matching a pattern is present by building Plug and Play style ids from
 * the PCI and USB device folders under /sys and testing each id against a wildcard pattern.
 * GetDeviceIds yields the PCI ids first, then the USB ids, both from ReadIds, which formats the
 * hex text that Hex reads from each device's two id files. The ids are produced lazily, so
 * IsHardwarePresent stops reading /sys at the first match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Finds devices by their Plug and Play id (PCI\VEN_xxxx&amp;DEV_xxxx, USB\VID_xxxx&amp;PID_xxxx),
    /// built here from the PCI and USB devices the system lists under /sys.
    /// </summary>
    [Pluggable("Default")]
    public class HardwareInterface : IHardwareInterface
    {
        public bool IsHardwarePresent(string pnpString)
        {
            // Escaping turns every character into a literal, and the escaped asterisk becomes .*
            // again, so PCI\VEN_AB12&DEV_* matches any device of that vendor; the anchors require
            // the whole id to match, in any case.
            Regex pattern = new Regex("^" + Regex.Escape(pnpString).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
            foreach (string id in GetDeviceIds())
            {
                if (pattern.IsMatch(id))
                    return true;
            }
            return false;
        }

        private static IEnumerable<string> GetDeviceIds()
        {
            foreach (string id in ReadIds("/sys/bus/pci/devices", "vendor", "device", "PCI\\VEN_{0}&DEV_{1}"))
                yield return id;
            foreach (string id in ReadIds("/sys/bus/usb/devices", "idVendor", "idProduct", "USB\\VID_{0}&PID_{1}"))
                yield return id;
        }

        private static IEnumerable<string> ReadIds(string bus, string vendorFile, string productFile, string format)
        {
            // When a bus folder does not exist, that bus yields no ids instead of throwing.
            if (!Directory.Exists(bus))
                yield break;
            foreach (string device in Directory.GetDirectories(bus))
            {
                string vendor = Path.Combine(device, vendorFile);
                string product = Path.Combine(device, productFile);
                // A device entry that lacks either id file is skipped.
                if (File.Exists(vendor) && File.Exists(product))
                    yield return String.Format(format, Hex(vendor), Hex(product));
            }
        }

        private static string Hex(string file)
        {
            string text = File.ReadAllText(file).Trim();
            // A leading 0x is dropped and the rest upper-cased, so 0xab12 and ab12 both become
            // AB12, the form the id formats expect.
            return (text.StartsWith("0x") ? text.Substring(2) : text).ToUpperInvariant();
        }
    }
}
