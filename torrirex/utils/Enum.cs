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
			DescriptionAttribute attribute = attributes_helper.first<DescriptionAttribute>((Enum)(object)value);
			return attribute == null ? value.ToString() : attribute.Description;
		}
	}
}
