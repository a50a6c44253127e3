/*
 * Shared helpers for the find and replace commands. They unpack the object-array command
 * parameters, turn the find-in-book flag into a scope, and pull report element identities out of
 * tree items.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	internal static class FindReplaceCommandUtilitites
	{
		/// <summary>
		/// True only when the items are neither null nor empty and each one is an IdentityTreeItem
		/// whose Value is a ReportElementIdentity.
		/// </summary>
		public static bool DoAllHaveElementIdentity(IEnumerable<ITreeItem> items)
		{
			if (!LinqExtensions.IsNullOrEmpty(items))
			{
				return items.All((ITreeItem i) => i is IdentityTreeItem identityTreeItem && identityTreeItem.Value is ReportElementIdentity);
			}
			return false;
		}

		public static FindReplaceScope GetFindReplaceScope(bool FindInBook)
		{
			if (!FindInBook)
			{
				return FindReplaceScope.FindInSheet;
			}
			return FindReplaceScope.FindInBook;
		}

		/// <summary>
		/// Lazy: it throws InvalidCastException on enumeration for an item that is not an
		/// IdentityTreeItem, and yields null for a Value of another type, so callers check
		/// DoAllHaveElementIdentity first.
		/// </summary>
		public static IEnumerable<ReportElementIdentity> GetElementIdentities(IEnumerable<ITreeItem> items)
		{
			return from i in items.Cast<IdentityTreeItem>()
				select i.Value as ReportElementIdentity;
		}

		public static (bool, IEnumerable<ITreeItem>) CastFindParameter(object parameter)
		{
			// A non-array parameter throws InvalidCastException here; null passes the cast and is
			// caught by the length check.
			object[] parameterArray = (object[])parameter;
			if (parameterArray == null || parameterArray.Length != 2)
			{
				throw new ArgumentException("Two parameters are needed to execute this command.");
			}
			if (!(parameterArray[0] is bool result))
			{
				throw new ArgumentException("The first parameter should be a boolean.");
			}
			return (result, CastTreeItemsParameter(parameterArray[1]));
		}

		/// <summary>
		/// Expects four entries: the find-in-book flag, two tree item lists, and a replace-all
		/// flag.
		/// </summary>
		public static (bool, IEnumerable<ITreeItem>, IEnumerable<ITreeItem>, bool) CastReplaceParameter(object parameter)
		{
			object[] parameterArray = (object[])parameter;
			if (parameterArray == null || parameterArray.Length != 4)
			{
				throw new ArgumentException("Four parameters are needed to execute this command.");
			}
			if (!(parameterArray[0] is bool result))
			{
				throw new ArgumentException("The first parameter should be a boolean.");
			}
			if (!(parameterArray[3] is bool replaceAll))
			{
				throw new ArgumentException("The fourth parameter should be a boolean.");
			}
			return (result, CastTreeItemsParameter(parameterArray[1]), CastTreeItemsParameter(parameterArray[2]), replaceAll);
		}

		public static IEnumerable<ITreeItem> CastTreeItemsParameter(object treeItems)
		{
			// Returns null instead of throwing for anything that is not a sequence of TreeItem.
			// Each Value must itself be an ITreeItem, or the lazy Cast throws when enumerated.
			if (!(treeItems is IEnumerable<TreeItem> items))
			{
				return null;
			}
			return items.Select((TreeItem i) => i.Value).Cast<ITreeItem>();
		}
	}
}
