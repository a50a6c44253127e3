/*
 * Builds the version element tree from one VersionRequest that includes scenarios. Scenario
 * entries become named groups, other entries become version elements, and children are added
 * recursively below each one. If no version is flagged as default, the first Plan-type version met
 * depth-first is marked default. That choice is tracked in two instance fields that GetElementTree
 * resets before each walk.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	public class VersionProvider : PlanningElementProvider
	{
		/// <summary>
		/// If one of the versions is set by the planning application to default, we should use that, otherwise one of the plans will be set as default.
		/// </summary>
		private VersionElement firstPlanningVersion;
		/// <summary>
		/// Both fields persist across calls on the same instance and are reset before each tree is
		/// walked in GetElementTree.
		/// </summary>
		private bool foundDefault;

		public VersionProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, int sortOrder)
			: base(provider, elementFactory, Strings.VersionsGroupName, sortOrder)
		{
		}

		public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
		{
			var versionRequest = new VersionRequest
			{
				Include = new VersionInclude
				{
					IncludeScenarios = true
				}
			};

			var response = await PlanningDataProvider.SubmitAsync(versionRequest, cancellationToken).ConfigureAwait(false);
			ProcessMessages(response);

			// Returns null, with no tree, when there is no response or the version list is null or
			// empty.
			if (response == null || response.Output.Versions.IsNullOrEmpty())
			{
				return null;
			}

			var typeGroup = new ReportElementTypeGroup(new PlanningElementTypeIdentity(EntityType.Version), RootElementName);
			var rootNode = new ReportElementNode(typeGroup);

			foundDefault = false;
			firstPlanningVersion = null;

			foreach (var version in response.Output.Versions)
			{
				AddChildVersions(rootNode, version);
			}

			// For example, with Actuals (Actual), Budget (Plan) and Forecast (Plan) and none
			// flagged default, Budget becomes the default.
			if (!foundDefault && firstPlanningVersion != null)
			{
				firstPlanningVersion.IsDefault = true;
			}

			return rootNode;
		}

		private void AddChildVersions(ReportElementNode parentNode, Planning.Client.Version apiVersion)
		{
			ReportElementNode versionNode;

			if (apiVersion.VersionType == VersionType.Scenarios)
			{
				var scenarioName = apiVersion.Name;
				// The identity comes only from the scenario name, so two scenarios with the same
				// name get equal identities.
				var scenarioIdentity = new StringEntityIdentity("Versions.GroupId" + scenarioName);
				var scenarioGroup = new ReportElementGroup(scenarioIdentity, scenarioName);
				versionNode = AppendChild(parentNode, scenarioGroup);
			}
			else
			{
				var version = ElementFactory.CreateVersion(apiVersion);

				if (version.IsDefault)
				{
					foundDefault = true;
				}
				// Checked in depth-first order, so a Plan version nested under an earlier scenario
				// wins over a later top-level one.
				if (firstPlanningVersion == null && apiVersion.VersionType == VersionType.Plan)
				{
					firstPlanningVersion = version;
				}

				versionNode = AppendChild(parentNode, version);
			}

			// Both scenario groups and version elements can hold children, and each child is
			// placed under the node just created.
			foreach (var child in apiVersion.Versions)
			{
				AddChildVersions(versionNode, child);
			}
		}
	}
}
