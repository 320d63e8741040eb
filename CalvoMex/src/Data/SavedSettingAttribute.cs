/*
 * Defines a marker attribute that has no members.
 */
using System;

namespace CalvoMex.Data
{
	public class SavedSettingAttribute : Attribute
	{
	}
}
