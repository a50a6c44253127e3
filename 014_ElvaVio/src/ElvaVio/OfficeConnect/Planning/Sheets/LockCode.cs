namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Represents the user access rights to the specified account, dimension, phase, and level.
    /// Refer to: WD-304616, package_write.go code, CanWrite method.
    /// </summary>
    public enum LockCode
    {
        /// <summary>
        /// accountCanWrite
        /// </summary>
        NotLocked = 0,
        /// <summary>
        /// accountIsLocked
        /// </summary>
        LockedGeneral,
        /// <summary>
        /// columnIsReadOnly
        /// </summary>
        ReadOnlyColumn,
        /// <summary>
        /// accountIsLinked
        /// </summary>
        LinkedAccount,
        /// <summary>
        /// accountHasFormula
        /// </summary>
        AccountHasFormula,
        /// <summary>
        /// accountMarkedLockedOnSheet
        /// </summary>
        AccountMarkedLockedOnSheet,
        /// <summary>
        /// phaseIsComplete
        /// </summary>
        VersionComplete,
        /// <summary>
        /// accountIsModeled
        /// </summary>
        ModeledAccount,
        /// <summary>
        /// accountIsAGroup
        /// </summary>
        GroupAccount,
        /// <summary>
        /// accountIsASplitActual
        /// </summary>
        SplitActual,
        /// <summary>
        /// accountIsParentOfSplitThatCannotBeWritten
        /// </summary>
        ParentSplitNotVisible,
        /// <summary>
        /// accountIsAPinnedRollup
        /// </summary>
        RollupPinned,
        /// <summary>
        /// accountIsRestricted
        /// </summary>
        Restricted,
        /// <summary>
        /// accountIsLinkedToAnotherPlan
        /// </summary>
        LinkedPlan,
        /// <summary>
        /// noSheetPermissionForUser
        /// </summary>
        NoEditableSheetPermission,
        /// <summary>
        /// cubeAccountHasDisjointedRollup
        /// </summary>
        DisjointedCubeRollup,
        /// <summary>
        /// cubeAccountHasDuplicateRollup
        /// </summary>
        DuplicateCubeRollup,
        /// <summary>
        /// accountIsASystemAccount
        /// </summary>
        SystemAccount,
        /// <summary>
        /// levelIsEliminationLevel
        /// </summary>
        EliminationLevel,
        /// <summary>
        /// userIsBeforeStartOfOpenAccessWindow
        /// </summary>
        LockedLeadingMonths,
        /// <summary>
        /// versionIsJournalEntry
        /// </summary>
        JournalEntryVersion,
        /// <summary>
        /// accountIsExchangeRate
        /// </summary>
        ExchangeRateAccount,
        /// <summary>
        /// versionIsTargetedToDifferentPhase
        /// </summary>
        UnavailableOnVersion,
        /// <summary>
        /// levelIsRollupNotEditable
        /// </summary>
        NotEditableRollup,
        /// <summary>
        /// accountIsActual
        /// </summary>
        Actuals,
        /// <summary>
        /// columnIsNotAvailableForSplitting
        /// </summary>
        SplitNotEditableColumn,
        /// <summary>
        /// cubeAccountIsEntered
        /// </summary>
        CubeEnteredAccount,
        /// <summary>
        /// noNorlelixAccessForUser
        /// </summary>
        UserAccessPermissionsNoAccess = 30,  //Needs to be non-existent on DEV
        /// <summary>
        /// norlelixAccessIsReadOnly
        /// </summary>
        UserAccessPermissionsReadOnly, //Needs to be non-existent on DEV
        /// <summary>
        /// Same as <see cref="NotLocked"/>.
        /// </summary>
        Unlocked = NotLocked
    }
}
