/*
 * Runs a WMI query for every instance of one class when constructed and keeps the result, then
 * reads a named property from each instance, optionally only from those a caller's predicate
 * accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace mdaTool
{
 public class HardInfo
 {
  private readonly IEnumerable<ManagementObject> _managementObject;

  public HardInfo(string wmiClass)
  {
   using (var searcher = new ManagementObjectSearcher("SELECT * FROM " + wmiClass))
   {
    try
    {
     _managementObject = searcher.Get().Cast<ManagementObject>();
    }
    catch
    {
     // If the query fails, the field stays null, so both readers then return null instead of an
     // empty sequence.
     _managementObject = null;
       Util.Log("ManagementObjectSearcher change failed");
     }
   }
  }

  public IEnumerable<string> GetWmiProperties(string wmiProperty)
        {
            if (_managementObject == null) return null;

            // OfType drops null and non-string values, so numeric or array properties yield
            // nothing here.
            return _managementObject.Select(x => x.GetPropertyValue(wmiProperty)).OfType<string>();
        }


        public IEnumerable<string> GetWmiProperties(string wmiProperty, Func<ManagementObject, bool> filter)
        {
            if (_managementObject == null) return null;

            // The filter runs before the property is read, so rejected instances are never asked
            // for the property.
            return _managementObject.Where(filter).Select(x => x.GetPropertyValue(wmiProperty)).OfType<string>();
        }
 }
}
