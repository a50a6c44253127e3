/*
 * Tests ribbon XML generation and callback dispatch of the custom UI managers without running
 * Office, using two small manager subclasses and minimal IRibbonControl and IRibbonUI
 * implementations. TreeManager builds its ribbon from a tab tree plus context menus, and
 * ListManager from a flat list of controls. Both route the base class's unhandled exceptions into
 * an Exceptions list, so tests can assert that a failing command or state delegate is caught and
 * reported once. The tests call GetCustomUI, OnLoad, OnAction, OnPressedAction and the Get
 * callbacks directly with a control id, and check that each answer comes from the control's
 * delegates at the time of the call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using ElvaVio.Common.Office.CustomUi;
using Microsoft.Office.Core;
using Xunit;

namespace ElvaVio.Common.Office.Tests
{
    public class CustomUiManagerTests
    {
        /// <summary>
        /// Namespace of the custom UI schema; every Element lookup uses it, so XML written in
        /// another namespace would make these lookups return null.
        /// </summary>
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/office/2009/07/customui";

        [Fact]
        public void GetCustomUI_WritesTheControlTreeWithTheCallbacksOfficeCallsBack()
        {
            // The tree mixes static values (label, screentip, keytip, size) with delegate
            // properties (GetLabel, IsVisible, IsEnabled, IsPressed), so the test can check that
            // each delegate turns into a callback attribute and each static value into a plain
            // one.
            var manager = new TreeManager(
                new RibbonTab("Tab", "Tab label", "T", "TabHelp")
                {
                    Children = new[]
                    {
                        new Group("Group", "Group label", new Bitmap(1, 1))
                        {
                            // The children are typed as the base control array so buttons, a split
                            // button, a toggle and a check box can sit in one group; their order
                            // is the element order checked below.
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button("Plain", "Plain label", "tip", null, "Help") { OnAction = () => { }, Size = "large", KeyTip = "P" },
                                new SplitButton("Split", "large")
                                {
                                    IsEnabled = () => true,
                                    Children = new GeneratedOfficeControl[]
                                    {
                                        new Button("SplitMain", "Main") { GetLabel = () => "Main", IsVisible = () => true },
                                        new Menu("SplitMenu", "Menu", null, null, "Help", "normal") { Children = new[] { new Button("Item", "Item") } },
                                    },
                                },
                                new ToggleButton("Toggle", "Toggle", null, null, null, "large") { IsPressed = () => true },
                                new CheckBox("Check", "Check", null, null),
                            },
                        },
                    },
                },
                new ContextMenu("ContextMenuCell")
                {
                    Children = new GeneratedOfficeControl[] { new Menu("CellMenu", "Cell menu", "Cut") { Tag = "Menu" }, new MenuSeparator("Separator", "Cut") },
                });

            // The Excel workbook ribbon id is passed, and the returned string is parsed so the
            // assertions can walk the XML.
            var customUi = XElement.Parse(manager.GetCustomUI("Microsoft.Excel.Workbook"));

            Assert.Equal(Ns + "customUI", customUi.Name);
            Assert.Equal("OnLoad", (string)customUi.Attribute("onLoad"));
            var tab = customUi.Element(Ns + "ribbon").Element(Ns + "tabs").Element(Ns + "tab");
            Assert.Equal(new[] { "Tab", "Tab label", "T", "TabHelp" }, Values(tab, "id", "label", "keytip", "insertBeforeMso"));
            var group = tab.Element(Ns + "group");
            // The group was given a Bitmap, so the XML must carry a getImage callback and no
            // imageMso attribute.
            Assert.Equal(new[] { "GetImage", null }, Values(group, "getImage", "imageMso"));
            Assert.Equal(
                new[] { "button", "splitButton", "toggleButton", "checkBox" },
                group.Elements().Select(e => e.Name.LocalName));

            var plain = ById(customUi, "Plain");
            // The fifth constructor argument shows up as imageMso, and the OnAction delegate
            // becomes onAction="OnAction"; Values returns the attributes in the listed order, so
            // the expected array must follow the same order.
            Assert.Equal(new[] { "Plain label", "tip", "Help", "large", "P", "OnAction" }, Values(plain, "label", "screentip", "imageMso", "size", "keytip", "onAction"));
            // No IsEnabled or IsVisible delegate was set on this button, so neither callback
            // attribute is written.
            Assert.Null(plain.Attribute("getEnabled"));
            Assert.Null(plain.Attribute("getVisible"));

            var splitMain = ById(customUi, "SplitMain");
            // Setting GetLabel replaces the static label with a getLabel callback, which is why
            // the label attribute must be absent.
            Assert.Equal(new[] { "GetLabel", "GetVisible" }, Values(splitMain, "getLabel", "getVisible"));
            Assert.Null(splitMain.Attribute("label"));
            Assert.Equal("GetEnabled", (string)ById(customUi, "Split").Attribute("getEnabled"));
            // SplitMenu was given a size argument, yet no size attribute may be written for it
            // inside the split button.
            Assert.Null(ById(customUi, "SplitMenu").Attribute("size"));
            // A button listed among a Menu's children must be written inside a menu element.
            Assert.Equal("menu", ById(customUi, "Item").Parent.Name.LocalName);

            // Toggle buttons and check boxes share the same pair of callbacks; OnPressedAction
            // receives the new pressed state, as the dispatch test below shows.
            Assert.Equal(new[] { "OnPressedAction", "GetPressed" }, Values(ById(customUi, "Toggle"), "onAction", "getPressed"));
            Assert.Equal(new[] { "OnPressedAction", "GetPressed" }, Values(ById(customUi, "Check"), "onAction", "getPressed"));

            var contextMenu = customUi.Element(Ns + "contextMenus").Element(Ns + "contextMenu");
            // Written with idMso, the context menu adds to the built-in cell menu named by that id
            // instead of declaring a new menu.
            Assert.Equal("ContextMenuCell", (string)contextMenu.Attribute("idMso"));
            Assert.Equal(new[] { "Cut", "Menu" }, Values(ById(customUi, "CellMenu"), "insertBeforeMso", "tag"));
            Assert.Equal("menuSeparator", ById(customUi, "Separator").Name.LocalName);

            // Every callback the XML names is a public method of the manager, which Office calls by name.
            var callbacks = customUi.DescendantsAndSelf().Attributes()
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get"))
                .Select(a => a.Value)
                .Distinct()
                .ToList();
            // GetMethod finds public methods only, so a callback that is private or has a
            // different name fails this assertion.
            Assert.All(callbacks, name => Assert.NotNull(typeof(TreeManager).GetMethod(name)));
        }

        [Fact]
        public void OnAction_RunsTheCommandOfTheControlWithTheReportedId()
        {
            // clicks records plain button commands and pressed records the states passed to the
            // check box, so the order of dispatched calls can be checked.
            var clicks = new List<string>();
            var pressed = new List<bool>();
            var manager = new ListManager(
                new OfficeControl("Group", "Group label"),
                new Button("First", "First", null, null) { OnAction = () => clicks.Add("First") },
                new Button("Second", "Second", null, null) { OnAction = () => clicks.Add("Second") },
                new PressableControl("Check", "Check", null, null) { OnAction = pressed.Add },
                new Button("Failing", "Failing", null, null) { OnAction = () => throw new InvalidOperationException("failed") });

            // The calls are, in order, a plain button, a group with no command, an id with no
            // control, two pressed actions and a throwing command; only the first and the pressed
            // ones leave a record, and none may throw out of the manager.
            manager.OnAction(new RibbonControl("Second"));
            manager.OnAction(new RibbonControl("Group"));
            manager.OnAction(new RibbonControl("Unknown"));
            manager.OnPressedAction(new RibbonControl("Check"), true);
            manager.OnPressedAction(new RibbonControl("Check"), false);
            manager.OnAction(new RibbonControl("Failing"));

            Assert.Equal(new[] { "Second" }, clicks);
            Assert.Equal(new[] { true, false }, pressed);
            // The exception from the Failing command is caught and passed to
            // UnhandledExceptionHandler, so it appears exactly once in Exceptions instead of
            // reaching the caller.
            Assert.Equal("failed", Assert.Single(manager.Exceptions).Message);
        }

        [Fact]
        public void GetCallbacks_ReadTheControlStateEachTimeOfficeAsks()
        {
            // Every delegate below captures loggedIn, so changing it later changes what each Get
            // callback returns without rebuilding the tree.
            var loggedIn = false;
            var ribbonUi = new RibbonUI();
            var manager = new TreeManager(
                new RibbonTab("Tab", "Tab", null, null)
                {
                    Children = new[]
                    {
                        new Group("Group", "Group") { IsVisible = () => loggedIn },
                        new Group("Other", "Other")
                        {
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button("LogIn", "Log in") { IsEnabled = () => !loggedIn, GetLabel = () => loggedIn ? "Log out" : "Log in" },
                                new CheckBox("Check", "Check", null, null) { IsPressed = () => loggedIn },
                                new Button("Broken", "Broken") { IsEnabled = () => throw new InvalidOperationException("broken") },
                            },
                        },
                    },
                });
            // InvalidateAllControls runs before OnLoad, while no IRibbonUI is known; the later
            // check that Invalidated holds only "LogIn" shows this call reached no ribbon.
            manager.InvalidateAllControls();
            // OnLoad hands over the IRibbonUI that later InvalidateControl calls are forwarded to.
            manager.OnLoad(ribbonUi);

            Assert.True(manager.GetEnabled(new RibbonControl("LogIn")));
            Assert.False(manager.GetVisible(new RibbonControl("Group")));
            Assert.True(manager.GetVisible(new RibbonControl("Other")));
            Assert.False(manager.GetPressed(new RibbonControl("Check")));
            Assert.Equal("Log in", manager.GetLabel(new RibbonControl("LogIn")));
            // The Other group has no GetLabel delegate, so GetLabel falls back to its static
            // label.
            Assert.Equal("Other", manager.GetLabel(new RibbonControl("Other")));

            loggedIn = true;
            // Only LogIn is invalidated, yet Group visibility and the Check state below also show
            // the new value, so the Get callbacks read the delegates on every call.
            manager.InvalidateControl("LogIn");

            Assert.False(manager.GetEnabled(new RibbonControl("LogIn")));
            Assert.True(manager.GetVisible(new RibbonControl("Group")));
            Assert.True(manager.GetPressed(new RibbonControl("Check")));
            Assert.Equal("Log out", manager.GetLabel(new RibbonControl("LogIn")));
            Assert.Equal(new[] { "LogIn" }, ribbonUi.Invalidated);

            // A throwing IsEnabled delegate yields false, and its exception goes to the handler
            // once.
            Assert.False(manager.GetEnabled(new RibbonControl("Broken")));
            Assert.Equal("broken", Assert.Single(manager.Exceptions).Message);
        }

        /// <summary>
        /// Finds the one element with this id anywhere below the root; Single fails the test if the
        /// id is missing or repeated.
        /// </summary>
        private static XElement ById(XElement customUi, string id)
        {
            return customUi.Descendants().Single(e => (string)e.Attribute("id") == id);
        }

        /// <summary>
        /// Reads the listed attributes in order, giving null for each one that is absent.
        /// </summary>
        private static IEnumerable<string> Values(XElement element, params string[] attributes)
        {
            return attributes.Select(a => (string)element.Attribute(a));
        }

        /// <summary>
        /// Sets RibbonTabs and ContextMenuItems in its constructor and leaves Commands null; every
        /// exception the base class reports lands in Exceptions.
        /// </summary>
        private sealed class TreeManager : GeneratedCustomUIManager
        {
            public TreeManager(RibbonTab tab, params ContextMenu[] contextMenus)
            {
                this.RibbonTabs = new[] { tab };
                this.ContextMenuItems = contextMenus;
            }

            public List<Exception> Exceptions { get; } = new List<Exception>();

            public override IEnumerable<RibbonTab> RibbonTabs { get; }

            public override IEnumerable<ContextMenu> ContextMenuItems { get; }

            public override IEnumerable<CommandControl> Commands { get; }

            /// <summary>
            /// The handler is the Add method of this instance's list, so each manager collects only
            /// its own exceptions.
            /// </summary>
            protected override Action<Exception> UnhandledExceptionHandler => this.Exceptions.Add;
        }

        /// <summary>
        /// Registers its controls directly in Controls and returns no XML from GetCustomUI, so it
        /// only exercises callback dispatch by id.
        /// </summary>
        private sealed class ListManager : CustomUiManager
        {
            public ListManager(params OfficeControl[] controls)
            {
                this.Controls.Add(controls);
            }

            public List<Exception> Exceptions { get; } = new List<Exception>();

            protected override Action<Exception> UnhandledExceptionHandler => this.Exceptions.Add;

            public override string GetCustomUI(string RibbonID) => null;
        }

        /// <summary>
        /// Carries only an id; Context and Tag are null, so the callbacks under test must find
        /// their control by Id alone.
        /// </summary>
        private sealed class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id)
            {
                this.Id = id;
            }

            public string Id { get; }

            public object Context => null;

            public string Tag => null;
        }

        /// <summary>
        /// Records each invalidation: "*" for a whole-ribbon Invalidate, or the id passed to
        /// InvalidateControl.
        /// </summary>
        private sealed class RibbonUI : IRibbonUI
        {
            public List<string> Invalidated { get; } = new List<string>();

            public void Invalidate() => this.Invalidated.Add("*");

            public void InvalidateControl(string ControlID) => this.Invalidated.Add(ControlID);
        }
    }
}
