/*
 * Common shape of a report outcome: a success flag, any messages, and the time the result was
 * produced.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public interface IReportResult
    {
        bool Succeeded { get; }

        IEnumerable<ReportMessage> Messages { get; }

        DateTime ResultTime { get; }
    }
}
