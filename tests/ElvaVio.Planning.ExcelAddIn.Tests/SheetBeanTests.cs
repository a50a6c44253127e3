/*
 * Runs SheetBean.Load on one canned service answer, passed as both of its first two arguments. The
 * tests check the header columns built from it, the account tree with each row's values, the
 * tree's count after an insert, and one renamed column. Every test loads again from the constant,
 * so no state is shared between them.
 */
using System.Linq;
using ElvaVio.OfficeConnect.Planning.Sheets;
using SheetBeans;
using Xunit;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// How the add-in builds a planning sheet's columns and account rows from the planning
    /// service's structure and data answers (the rule Refresh sheet rests on).
    /// </summary>
    public sealed class SheetBeanTests
    {
        private const string Response =
            "<response success=\"true\"><output><Sheet gridSerial=\"4\" editable=\"true\" userId=\"7\" startTimeslot=\"0\" coarsestStratumId=\"1\" finestStratumId=\"2\">" +
            "<columns num-frozen=\"1\"><input-grid code=\"grid\" is-splitable=\"false\" title=\"Plan\" read-only=\"false\" id=\"1\" /></columns>" +
            "<Grid><Par><P List=\"m1,m2,y1\" /></Par><LeftCols><C Name=\"h0\" CanEdit=\"0\" /></LeftCols>" +
            "<Cols><C Name=\"m1\" CanEdit=\"1\" /><C Name=\"m2\" CanEdit=\"1\" /><C Name=\"y1\" CanEdit=\"0\" /></Cols>" +
            "<Header h0=\"Account\" m1=\"Jan\" m2=\"Feb\" y1=\"FY\" />" +
            "<Body><B><I id=\"60\" rn=\"1\" CanEdit=\"false\" h0=\"Expenses\" h0Id=\"60\">60@1@7@2@9@" +
            "<I id=\"61\" rn=\"2\" CanEdit=\"true\" h0=\"Salaries\" h0Id=\"61\">61@2@5@@5@</I>" +
            "<I id=\"62\" rn=\"3\" CanEdit=\"true\" h0=\"Rent\" h0Id=\"62\">62@3@2@2@4@</I></I></B></Body></Grid>" +
            "<Currency code=\"USD\" desc=\"US Dollar\" precision=\"2\" /><gridMeta>{\"m1\":{\"i\":\"m1\",\"s\":12,\"a\":0,\"sl\":0},\"m2\":{\"i\":\"m2\",\"s\":13,\"a\":0,\"sl\":0},\"y1\":{\"i\":\"y1\",\"a\":0,\"sl\":1}}</gridMeta>" +
            "</Sheet></output></response>";

        [Fact]
        public void The_account_column_months_and_year_total_become_the_sheets_columns()
        {
            SheetBean bean = Load(out _);

            // There is one header entry per column, in order: the LeftCols column first, then the
            // Cols. The editable months become gridCell, and y1 becomes timeRollup.
            Assert.Equal(
                new[] { Header.ColType.accountorplan, Header.ColType.gridCell, Header.ColType.gridCell, Header.ColType.timeRollup },
                bean.header.Select(h => h.type).ToArray());
            Assert.Equal(new[] { "Account", "Jan", "Feb", "FY" }, bean.header.Select(h => h.value).ToArray());
        }

        [Fact]
        public void Account_rows_keep_their_tree_and_values()
        {
            Load(out AccountTree rows);

            AccountTreeNode expenses = rows.lookupNodeByAid("60");
            Assert.Equal("Expenses", expenses.name);
            // FirstChild and then nexSibling walk the children in document order.
            Assert.Equal(new[] { "Salaries", "Rent" }, new[] { expenses.FirstChild.name, expenses.FirstChild.nexSibling.name });
            Assert.Equal(new[] { "2", "2", "4" }, rows.lookupNodeByAid("62").dataRow.Select(c => c.value));
            // An empty field between two "@" is kept as an empty string. Salaries therefore still
            // has three values, aligned with the three columns.
            Assert.Equal(new[] { "5", string.Empty, "5" }, rows.lookupNodeByAid("61").dataRow.Select(c => c.value));
        }

        [Fact]
        public void A_row_added_to_the_tree_is_counted()
        {
            Load(out AccountTree rows);
            // The count includes the parent Expenses row, not only the leaves.
            Assert.Equal(3, rows.count);

            // Travel goes under Expenses with one empty cell for each of the three data columns.
            rows.InsertTreeNodeLastChild(rows.lookupNodeByAid("60"), "Travel", new GridCell[3], "63", false, null);

            Assert.Equal(4, rows.count);
        }

        [Fact]
        public void A_column_whose_name_has_a_v_without_a_version_number_is_an_ordinary_column()
        {
            // Every "y1" is replaced, in the List, Cols, Header and gridMeta alike. The column
            // keeps its header text "FY", and the expected header list is unchanged.
            string response = Response.Replace("y1", "avg");

            SheetBean bean = SheetBean.Load(response, response, APSheetType.Standard, "4", new Version { Id = "2", Name = "Budget" }, "{}", out string message, out _);

            // Passing message as the assertion text makes a failed load report the loader's own
            // explanation.
            Assert.True(bean != null, message);
            Assert.Equal(new[] { "Account", "Jan", "Feb", "FY" }, bean.header.Select(h => h.value).ToArray());
        }

        private static SheetBean Load(out AccountTree rows)
        {
            SheetBean bean = SheetBean.Load(Response, Response, APSheetType.Standard, "4", new Version { Id = "2", Name = "Budget" }, "{}", out string message, out rows);
            Assert.True(bean != null, message);
            return bean;
        }
    }
}
