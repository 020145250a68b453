/*
 * An assembly-level attribute that may repeat, whose constructor takes one string and stores
 * nothing.
 */
using System;

namespace vc.cppcli.attributes
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string _)
		{
		}
	}
}
