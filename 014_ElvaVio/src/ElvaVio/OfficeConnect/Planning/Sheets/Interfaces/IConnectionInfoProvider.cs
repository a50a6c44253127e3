/*
 * Supplies the planning API URL and a credential. GetCredential's forceLogOn flag defaults to
 * false.
 */
using System;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    public interface IConnectionInfoProvider
    {
        Uri PlanningAPIUrl { get; }

        ICredential GetCredential(bool forceLogOn = false);
    }
}
