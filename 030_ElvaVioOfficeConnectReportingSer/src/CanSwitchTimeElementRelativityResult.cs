namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Indicates what result the SwitchTimeElementRelativityService found during execution.
	/// </summary>
	public enum CanSwitchTimeElementRelativityResult
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown,
		/// <summary>
		/// Everything checked. Relativity change is allowed.
		/// </summary>
		Allowed,
		/// <summary>
		/// Shared settings exist in reports with different relativities. Must prompt to break groups or cancel.
		/// </summary>
		MustPromptForBreakOrKeep,
		/// <summary>
		/// User is attempting to change relativity of a group primary member and user does not have 
		/// group permissions.
		/// </summary>
		CannotReplaceGroupPrimaryMember,
		/// <summary>
		/// User is attempting to change relativity of a group primary member with version 2 hierarchy rules.
		/// </summary>
		MustPromptForHierarchyRuleViolation,
		/// <summary>
		/// Not found. This value is set when the element specified in the relativity change 
		/// is not found by the cache.
		/// </summary>
		NotFound
	}
}
