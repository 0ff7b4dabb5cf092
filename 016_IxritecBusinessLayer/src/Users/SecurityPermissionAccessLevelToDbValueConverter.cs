/*
 * Translates security permission access levels to and from their stored text form, using one
 * lookup table for both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Users
{
	internal class SecurityPermissionAccessLevelToDbValueConverter
	{
		private static readonly Dictionary<SecurityPermissionAccessLevel, string> Items = new Dictionary<SecurityPermissionAccessLevel, string>
		{
			{ SecurityPermissionAccessLevel.Allow, Allow },
			{ SecurityPermissionAccessLevel.AllowWithApproval, AllowWithApproval },
			{ SecurityPermissionAccessLevel.Deny, Deny }
		};
		private const string Allow = "Allow";
		private const string AllowWithApproval = "Allow with approval";
		private const string Deny = "Deny";

		/// <summary>
		/// Throws KeyNotFoundException for an enum value absent from Items.
		/// </summary>
		internal string Convert(SecurityPermissionAccessLevel accessLevel)
		{
			return Items[accessLevel];
		}

		internal SecurityPermissionAccessLevel Convert(string accessLevel)
		{
			// Matching ignores case, so "deny" yields Deny; unmatched or null text makes First
			// throw InvalidOperationException.
			return Items.First(x => String.Compare(accessLevel, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
		}
	}
}
