/*
 * Checks whether a dynamic value has a member with the given name. ExpandoObject is checked by its
 * dictionary keys, and other objects by a public property lookup through reflection; null gives
 * false.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace Common.Utils
{
	public static class DynamicClassExtensions
	{
		public static bool IsPropertyExist(dynamic data, string propertyname)
		{
			if (data ==null)
				return false;

			if (data is ExpandoObject)
			{
				return ((IDictionary<string, object>)data).ContainsKey(propertyname);
			}
			else
			{
				return data.GetType().GetProperty(propertyname) != null;
			}
		}
	}
}
