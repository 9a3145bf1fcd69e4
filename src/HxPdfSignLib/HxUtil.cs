/*
 * Copies property values from one object to another wherever a property name matches.
 */
using System;
using System.Reflection;

namespace HxPdfSignLib
{
	/// <summary>
	/// HxUtil 工具类。
	/// </summary>
	public class  HxUtil
	{
		/// <summary>
		/// 公共方法，将 s 的同名属性值复制到 d (PropertiesCopy)
		/// </summary>
		public static void PropertiesCopy<D, S>(D d, S s)
		{
			try
			{
				// Source properties come from the runtime type of s, but destination ones come
				// from the declared type D, so properties only on a subclass of D are never
				// written; a null s throws here.
				Type sType = s.GetType();
				Type dType = typeof(D);
				PropertyInfo[] spropertys = sType.GetProperties();
				PropertyInfo[] dpropertyies = dType.GetProperties();
				foreach (PropertyInfo sp in spropertys)
				{
					foreach (PropertyInfo dp in dpropertyies)
					{
						// Names must match exactly, including case. If a value can't be assigned
						// or the destination has no setter, SetValue throws, and copying stops
						// with earlier properties already set.
						if (dp.Name == sp.Name)
							dp.SetValue(d, sp.GetValue(s, null), null);
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
