using System;
using System.Linq;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// The Planning add-in in the Excel host over the planning service stand-in: start-up, the
    /// licence agreement, logging in through the add-in's dialog, and refreshing a planning sheet.
    /// Under Mono each step that reaches the WPF task pane ends in the add-in's error message,
    /// which the user dismisses with its OK button ("autoclick OK").
    /// </summary>
    public sealed class PlanningAddInHostTests : IDisposable
    {
        private static readonly string[] LogIn =
        {
            "press LogInButton",
            "click Accept",
            "fill \"User name\" planner@example.test",
            "fill Password plan-2025",
            "click OK",
        };

        private readonly PlanningServiceProcess service = new PlanningServiceProcess();
        private readonly HostProcess host = new HostProcess();

        public void Dispose()
        {
            this.host.Dispose();
            this.service.Dispose();
        }

        [Fact]
        public void Refreshing_the_planning_sheet_writes_the_model_rows_into_the_cells()
        {
            string output = this.host.Run(
                this.service,
                new[] { "autoclick OK", "open planning/expense-plan.xml", "activate \"Expense Plan\"" }
                    .Concat(LogIn)
                    .Concat(new[] { "press RefreshSheetButton", "print", "ribbon" })
                    .ToArray());

            Assert.Equal(new[] { "Account", "Jan 2026", "Feb 2026", "Mar 2026" }, Row(output, "Account").Skip(1).Take(4));
            Assert.Equal(new[] { "103000", "54000", "2500" }, Row(output, "Total").Skip(2).Take(3));
            Assert.Equal(new[] { "Salaries", "103000", "54000", string.Empty }, Row(output, "Salaries").Skip(1).Take(4));
            Assert.Equal("157000", Row(output, "Salaries").Last());
            Assert.Equal("2500", Row(output, "Travel").Last());

            // The ribbon reads the sheet's named data ranges, which the refresh defined.
            Assert.DoesNotContain("0x800A03EC", output);
            Assert.Contains("button RefreshSheetButton \"Refresh sheet\"" + Environment.NewLine, output);
        }

        [Fact]
        public void Logging_in_takes_the_instance_of_the_sheet_from_the_users_instances()
        {
            string workbook = this.host.WriteFile(
                "cost-plan.xml",
                "<workbook activeSheet=\"Cost Plan\"><worksheet name=\"Cost Plan\">" +
                "<property name=\"AdaptiveSheet\" value=\"0b5d7e0c-64a4-4a3e-8d2b-3c1f9a6e2d17\" />" +
                "<property name=\"AdaptivePlanningSheet\" value=\"1\" />" +
                "<property name=\"INSTANCECODE\" value=\"OPS\" />" +
                "<property name=\"VERSION\" value=\"Working Plan\" />" +
                "<property name=\"LEVEL\" value=\"Sandbox\" />" +
                "<property name=\"LEVEL_ID_KEY\" value=\"1\" />" +
                "<property name=\"SHEETS\" value=\"Cost Plan\" />" +
                "<property name=\"SHEETID\" value=\"1\" />" +
                "<property name=\"ASSUMPTION\" value=\"-1\" />" +
                "</worksheet></workbook>");

            string output = this.host.Run(
                this.service,
                new[] { "autoclick OK", "open " + workbook }
                    .Concat(LogIn)
                    .Concat(new[] { "press RefreshSheetButton", "print" })
                    .ToArray());

            // The user's default instance is DEMO; the sheet's OPS is found in the list the log-in loaded.
            Assert.Equal(new[] { "Energy", "7300" }, Row(output, "Energy").Skip(1).Take(2));
            Assert.Equal("7300", Row(output, "Total").Last());
        }

        [Fact]
        public void Logging_in_with_a_wrong_password_leaves_the_user_logged_out()
        {
            string output = this.host.Run(
                this.service,
                "autoclick OK",
                "press LogInButton",
                "click Accept",
                "fill \"User name\" planner@example.test",
                "fill Password wrong",
                "click OK",
                "ribbon");

            // The service's own message, not the exception's type.
            Assert.Contains("  The session ticket or log-in is not valid." + Environment.NewLine, output);
            Assert.Contains("button LogInButton \"Log in\"" + Environment.NewLine, output);
            Assert.Contains("button LogOutButton \"Log out\" hidden", output);
        }

        [Fact]
        public void Declining_the_licence_agreement_shows_no_log_in()
        {
            string output = this.host.Run(this.service, "autoclick OK", "press LogInButton", "click Decline", "ribbon");

            Assert.Contains("dialog \"License Agreement\":", output);
            Assert.DoesNotContain("dialog \"Log In\":", output);
            Assert.Contains("button LogOutButton \"Log out\" hidden", output);
        }

        [Fact]
        public void Logging_out_shows_the_log_in_button_again()
        {
            string output = this.RunOnExpensePlan("press RefreshSheetButton", "press LogOutButton", "ribbon");

            Assert.Contains("button LogInButton \"Log in\"" + Environment.NewLine, output);
            Assert.Contains("button RefreshSheetButton \"Refresh sheet\" disabled", output);
        }

        [Fact]
        public void Viewing_an_account_by_level_loads_the_sheet_for_that_account()
        {
            string output = this.RunOnExpensePlan("press RefreshSheetButton", "rightclick A4", "press ViewByModeContextButton", "print");

            // The standard sheet's account rows offer the switch; the sheet then shows only Salaries.
            Assert.Contains("button ViewByModeContextButton \"View by Level\"" + Environment.NewLine, output);
            Assert.Equal(new[] { "Salaries", "103000", "54000" }, Row(output, "Salaries").Skip(1).Take(3));
            Assert.DoesNotContain(output.Substring(output.LastIndexOf("sheet Expense Plan:", StringComparison.Ordinal)).Split('\n'), l => l.Contains("Travel"));
        }

        [Fact]
        public void The_row_details_of_a_planned_account_are_asked_of_the_service()
        {
            string output = this.RunOnExpensePlan("press RefreshSheetButton", "rightclick C4", "press RowDetailsContextButton");

            Assert.Contains("button RowDetailsContextButton \"Row Details\"" + Environment.NewLine, output);
            Assert.DoesNotContain("The row details could not be shown.", output);
        }

        [Fact]
        public void Accepting_the_display_options_loads_the_sheet_again()
        {
            string output = this.RunOnExpensePlan(
                "press RefreshSheetButton", "select C4", "press DisplayOptionsButton", "dialog", "click OK", "print",
                "press DisplayOptionsButton", "fill Start \"Start of Plan\"", "click OK",
                "press DisplayOptionsButton", "fill 28 2", "click OK", "print");

            // The version's start and end periods make the default range valid, so OK is enabled.
            Assert.Contains("dialog \"Display Options\":", output);
            Assert.DoesNotContain("The time range must overlap the version.", output);
            Assert.Equal("157000", Row(output, "Salaries").Last());

            // The start of plan, offset by two months (the box shown once the dialog opens on that
            // start type), reaches the service with the sheet: the sheet starts in March.
            Assert.Equal("Mar 2026", Row(output, "Account")[2]);
        }

        [Theory]
        [InlineData("PreserveFormattingCheckBox", "\"Preserve Formatting\" [x]")]
        [InlineData("GroupAccountsCheckBox", "\"Group accounts\" [ ]")]
        public void Pressing_a_settings_check_box_turns_its_setting_over(string checkBox, string shown)
        {
            string output = this.RunOnExpensePlan("press RefreshSheetButton", "press " + checkBox, "ribbon");

            Assert.Contains("checkBox " + checkBox + " " + shown, output);
        }

        [Theory]
        [InlineData("AboutButton", "dialog \"About\":", "Label \"ElvaVio Planning\"")]
        [InlineData("LicenseTermsButton", "dialog \"License Agreement\":", "Button \"Decline\"")]
        public void The_help_menu_shows_its_dialogs_without_log_in(string button, string dialog, string control)
        {
            string output = this.host.Run(this.service, "press " + button, "dialog");

            Assert.Contains(dialog, output);
            Assert.Contains(control, output);
        }

        /// <summary>
        /// Opens the example workbook, logs in and runs the commands on its planning sheet.
        /// </summary>
        private string RunOnExpensePlan(params string[] commands)
        {
            return this.host.Run(
                this.service,
                new[] { "autoclick OK", "open planning/expense-plan.xml", "activate \"Expense Plan\"" }
                    .Concat(LogIn)
                    .Concat(commands)
                    .ToArray());
        }

        /// <summary>
        /// The cells of the printed grid's row whose first column holds the text.
        /// </summary>
        private static string[] Row(string output, string firstColumn)
        {
            string line = output.Split('\n').LastOrDefault(l => l.Contains("|") && l.Split('|').Length > 1 && l.Split('|')[1].Trim() == firstColumn);
            Assert.True(line != null, "No row " + firstColumn + " in:" + Environment.NewLine + output);
            return line.Split('|').Select(c => c.Trim()).ToArray();
        }
    }
}
