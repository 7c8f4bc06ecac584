using System;
using System.ComponentModel;
using System.Reflection;

namespace torrirex.utils
{
	/// <summary>
	/// Useful static method for working with enums.
	/// </summary>
	public static class Enum<T> 
	{
		public static string Description(T value) 
		{
			// A value that is no named member, such as combined flags, has no field.
			FieldInfo field = typeof(T).GetField(value.ToString());
			DescriptionAttribute attribute = field == null ? null : attributes_helper.first<DescriptionAttribute>(field);
			return attribute == null ? value.ToString() : attribute.Description;
		}
	}
}
