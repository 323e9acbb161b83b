using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Lorrator.LPAServiceDiscoveryLibrary
{
    /// <summary>
    /// Reads the optional adapter list that sits beside this assembly; callers get null when there
    /// is no file or reading fails.
    /// </summary>
    public static class ClientNICsHelper
    {
        public static List<string> ClientNICs()
        {
            // Null (not empty) signals "no file", so callers can fall back to all active adapters.
            List<string> result = null;
            
            try
            {
                // package where this assembly is located
                string assemblypath = Assembly.GetExecutingAssembly().Location;

                // find installed location of CMP
                string cmppath = Path.GetDirectoryName(assemblypath);

                string filepath = Path.Combine(cmppath, "CMPClientNICList.txt");

                // file does exist
                if (File.Exists(filepath))
                {
                    // read whole file into array
                    string[] records = File.ReadAllLines(filepath);

                    // An existing file with no usable lines yields an empty list rather than null.
                    result = new List<string>();

                    // and check for empty or commented lines
                    foreach (var item in records)
                    {
                        string record = item.Trim();
                        // Blank lines and lines starting with '*' are skipped; surrounding
                        // whitespace is trimmed before the check.
                        if (string.IsNullOrEmpty(record) || record.StartsWith("*"))
                            continue;

                        result.Add(record);
                    }
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
