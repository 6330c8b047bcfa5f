/*
 * Reads a file of key=value lines into a dictionary, trimming both sides of each line.
 */
using System.Collections.Generic;
using System.IO;

namespace BatteryBar.Utilities
{
    internal static class KeyValueFile
    {
        public static Dictionary<string, string> Read(string filename)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(filename))
            {
                int separator = line.IndexOf('=');
                // Requiring separator > 0 skips lines with no '=' and lines whose key would be
                // empty. Only the first '=' splits, so "A=B=C" gives key A and value "B=C". A
                // later duplicate key overwrites an earlier one.
                if (separator > 0)
                {
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
            return values;
        }
    }
}
