/*
 * Defines an attribute with one string constructor argument, which it discards.
 */
using System;

namespace EmbeddedData
{
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
