/*
 * Lets the generic cell value selection base work with plan values of an AssignablePlan column.
 * Each override forwards lookups by id or by name to the column itself, shows an item by its Name,
 * and builds the selection tree from the column with a DimensionValuesTreeHelper.
 */
using System.Collections.Generic;
using System.Windows;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Planning.Windows;
using ElvaVio.OfficeConnect.Planning.Windows.Wpf;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
  internal class PlanValueSelectionHelper : CellValueSelectionHelper<AssignablePlan, PlanValue>
  {
    public PlanValueSelectionHelper(ISessionInformation session, ISheet sheet) : base(session, sheet)
    {
    }

    protected override string GetItemName(PlanValue item)
    {
      return item.Name;
    }

    protected override PlanValue GetItemById(AssignablePlan column, int id)
    {
      return column.GetPlanValueById(id);
    }

    protected override IEnumerable<PlanValue> GetItemsByName(AssignablePlan column, string name)
    {
      return column.GetPlanValuesByName(name);
    }

    protected override ViewModels.BuildTreeResult GetTree(AssignablePlan column)
    {
      // A new helper is created for each call, so no tree state carries over between columns.
      DimensionValuesTreeHelper helper = new DimensionValuesTreeHelper();
      return helper.BuildTree(column);
    }
  }
}
