/*
 * Exposes sheet calculate, sheet activated and selection changed events from the spreadsheet to
 * subscribers.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ISpreadsheetEventRouter
    {
        event EventHandler<SheetEventArgs> SheetCalculate;
        event EventHandler<SheetEventArgs> SheetActivated;
        
        event EventHandler<EventArgs> SelectionChanged;
    }
}
