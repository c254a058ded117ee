// Stand-in for First.Commons.Property.DynaAccessUtils, outside code that no registry serves:
// reads the public readable properties of an object by reflection.
using System;
using System.Collections;
using System.Reflection;

namespace First.Commons.Property
{
	public class DynaAccessUtils
	{
		/// <summary>
		/// Names of the public instance properties that can be read without an index.
		/// </summary>
		public static string[] GetPropertyNames(object oTarget)
		{
			ArrayList alNames = new ArrayList();
			foreach (PropertyInfo pi in oTarget.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (pi.CanRead && pi.GetIndexParameters().Length == 0)
				{
					alNames.Add(pi.Name);
				}
			}
			return (string[])alNames.ToArray(typeof(string));
		}

		public static object GetProperty(object oTarget, string sName)
		{
			return oTarget.GetType().GetProperty(sName, BindingFlags.Public | BindingFlags.Instance).GetValue(oTarget, null);
		}
	}
}
