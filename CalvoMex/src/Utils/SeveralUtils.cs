/*
 * Static helpers that pick a MAC address from the first active network interface, turn
 * product-to-feature license maps into display text, compare two sequences regardless of order,
 * and convert a drawing icon into a WPF image source. Both license formatters build one line per
 * product, followed by that product's feature names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using CalvoMex.DRM;

namespace CalvoMex.Utils
{
    public class SeveralUtils
    {
        public static string GetMacAddress()
        {
            // Returns the physical address as uppercase hex without separators, taken from the
            // first interface that is up in enumeration order, or null when none is up.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
        }

        public static string FormatLicenseInformation(Dictionary<Product, List<int>> _licenses)
        {
            if (_licenses == null) return "";

            string _output = "";

            // Each product yields "Product - FeatureA - FeatureB"; a newline goes before every
            // product except the first, so an empty map gives "".
            foreach (var kvp in _licenses)
            {
                if(!_output.Equals(""))
                {
                    _output += "\n";
                }
                _output += kvp.Key;
                foreach (var feature in kvp.Value)
                {
                    _output += " - " + Enums.GetFeatureName(kvp.Key, feature);
                }
            }

            return _output;
        }

        /// <summary>
        /// Replaces the JSON key data in place with the formatted license text; if parsing fails or
        /// yields null, data is left unchanged.
        /// </summary>
        public static void FormatLicenseInformation(ref string data)
        {
            EzKeyData _localKeyData;
            try
            {
                _localKeyData = JsonConvert.DeserializeObject<EzKeyData>(data);
            }
            catch
            {
                return;
            }
            if (_localKeyData == null) return;
            string _output = "";

            // When Licenses is null, data still becomes "".
            if (_localKeyData.LicenseData.Licenses!= null)
            {
                foreach (var kvp in _localKeyData.LicenseData.Licenses)
                {
                    if (!_output.Equals(""))
                    {
                        _output += "\n";
                    }
                    _output += kvp.Key;
                    foreach (var feature in kvp.Value)
                    {
                        _output += " - " + Enums.GetFeatureName(kvp.Key, feature);
                    }
                }
            }
            data = _output;
        }

        /// <summary>
        /// True when both sequences hold the same elements with the same counts. For [1,2,2] and
        /// [2,1,2], the counts 1:1 and 2:2 fall back to zero. For [1,2] and [1,2,2], the third item
        /// drives the count for 2 to -1, giving false. Null input gives false.
        /// </summary>
        public static bool ScrambledEquals<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            if (list1 == null || list2 == null) return false;
            var cnt = new Dictionary<T, int>();
            foreach (T s in list1)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]++;
                }
                else
                {
                    cnt.Add(s, 1);
                }
            }
            foreach (T s in list2)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]--;
                }
                else
                {
                    // An element that never appeared in list1 ends the check early.
                    return false;
                }
            }
            return cnt.Values.All(c => c == 0);
        }

        public static ImageSource GetImageSource(System.Drawing.Icon anIcon)
        {
            // Int32Rect.Empty takes the whole icon; the icon's handle must stay valid during the
            // call.
            return Imaging.CreateBitmapSourceFromHIcon(anIcon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

    }
}
