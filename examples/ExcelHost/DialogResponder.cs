using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ExcelHost
{
    /// <summary>
    /// Lets the user answer the add-in's Windows Forms dialogs: while a modal dialog is open, a
    /// timer on the dialog's message loop shows the dialog's controls and reads the user's next
    /// lines as actions on them (fill a text box, tick a check box or a list's item, click a button,
    /// double-click a tree's node).
    /// A dialog that a click opens (a message box from the dialog's own click handler) is answered
    /// in turn while the click waits for it.
    /// </summary>
    public sealed class DialogResponder : IDisposable
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly Timer timer;
        private Form shownForm;
        private bool busy;

        public DialogResponder(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
            this.timer = new Timer { Interval = 100 };
            this.timer.Tick += this.OnTick;
            this.timer.Start();
        }

        /// <summary>
        /// Gets or sets the button that the user presses on every message box that shows, or
        /// <c>null</c> to answer message boxes one by one.
        /// </summary>
        public string AutoClick { get; set; }

        public void Dispose()
        {
            this.timer.Dispose();
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (this.busy)
            {
                return;
            }

            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null)
            {
                return;
            }

            this.busy = true;
            try
            {
                if (form != this.shownForm)
                {
                    this.shownForm = form;
                    this.Show(form);
                    if (this.AutoClick != null && MessageText(form) != null)
                    {
                        this.output.WriteLine("> (click {0})", this.AutoClick);
                        ((IButtonControl)this.Find(form, this.AutoClick, c => c is ButtonBase)).PerformClick();
                        return;
                    }
                }

                this.Answer(form);
            }
            finally
            {
                this.busy = false;
            }
        }

        private void Show(Form form)
        {
            this.output.WriteLine("dialog \"{0}\":", form.Text);
            if (MessageText(form) is string message)
            {
                this.output.WriteLine("  " + message.Replace("\n", "\n  "));
            }

            int index = 0;
            foreach (Control control in Flatten(form))
            {
                index++;
                string state = control.Enabled ? string.Empty : " disabled";
                if (control is CheckBox checkBox)
                {
                    state += checkBox.Checked ? " [x]" : " [ ]";
                }
                else if (control is CheckedListBox list)
                {
                    state += string.Concat(list.Items.Cast<object>().Select((item, i) => string.Format("\n      {0}. {1} {2}", i + 1, list.GetItemChecked(i) ? "[x]" : "[ ]", list.GetItemText(item))));
                }
                else if (control is TreeView tree)
                {
                    state += string.Concat(Nodes(tree.Nodes).Select((node, i) => string.Format("\n      {0}. {1}{2}", i + 1, new string(' ', 2 * node.Level), node.Text)));
                }

                string text = control is TextBox textBox && textBox.UseSystemPasswordChar ? new string('*', textBox.TextLength) : control.Text;
                this.output.WriteLine("  [{0}] {1} \"{2}\"{3}", index, control.GetType().Name, Shorten(text), state);
            }
        }

        /// <summary>
        /// Reads the user's lines until one closes or acts on the dialog.
        /// </summary>
        private void Answer(Form form)
        {
            string line = this.input.ReadLine();
            if (line == null)
            {
                this.output.WriteLine("> (no more input: the dialog is closed)");
                form.Close();
                return;
            }

            this.output.WriteLine("> " + line);
            List<string> words = CommandLine.Split(line);
            if (words.Count == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
            {
                return;
            }

            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "fill":
                        Control box = this.Find(form, words[1], c => c is TextBoxBase || c is ComboBox);
                        box.Focus();
                        int selected = (box as ComboBox)?.SelectedIndex ?? -1;
                        box.Text = string.Join(" ", words.Skip(2));
                        if (box is ComboBox combo && combo.SelectedIndex != selected)
                        {
                            // A user's choice in the list is committed, as the mouse or the keys commit it.
                            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });
                        }

                        break;
                    case "check":
                    case "uncheck":
                        if (words.Count > 2)
                        {
                            var list = (CheckedListBox)this.Find(form, words[1], c => c is CheckedListBox);
                            int item = int.TryParse(words[2], out int number) ? number - 1 : list.Items.Cast<object>().Select(list.GetItemText).ToList().FindIndex(t => string.Equals(t, words[2], StringComparison.OrdinalIgnoreCase));
                            list.SetItemChecked(item, words[0] == "check");
                            break;
                        }

                        ((CheckBox)this.Find(form, words[1], c => c is CheckBox)).Checked = words[0] == "check";
                        break;
                    case "choose":
                        var tree = (TreeView)this.Find(form, words[1], c => c is TreeView);
                        List<TreeNode> nodes = Nodes(tree.Nodes).ToList();
                        TreeNode node = nodes[int.TryParse(words[2], out int position) ? position - 1 : nodes.FindIndex(n => string.Equals(n.Text, words[2], StringComparison.OrdinalIgnoreCase))];

                        // A double-click selects the node, then reports it; reported from the
                        // dialog's message loop, as a click is, so that what it opens is answered.
                        tree.SelectedNode = node;
                        form.BeginInvoke(new Action(() => typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) })));
                        break;
                    case "click":
                        Control button = this.Find(form, words[1], c => c is ButtonBase);
                        if (!button.Enabled)
                        {
                            throw new InvalidOperationException("the button is disabled");
                        }

                        // Focused first, as a mouse click does: a box that refuses its text keeps
                        // the focus, and the click does nothing.
                        if (!button.Focus())
                        {
                            throw new InvalidOperationException("the focus stays on " + form.ActiveControl?.GetType().Name + " \"" + form.ActiveControl?.Text + "\"");
                        }

                        // Clicked from the dialog's message loop, after this tick: the timer (which
                        // does not tick again inside its own tick) then answers what the click opens.
                        form.BeginInvoke(new Action(((IButtonControl)button).PerformClick));
                        break;
                    case "dialog":
                        this.Show(form);
                        break;
                    default:
                        this.output.WriteLine("a dialog is open: fill <control> <text>, check|uncheck <control> [<list item>], choose <tree> <node>, click <control>, dialog");
                        break;
                }
            }
            catch (Exception exception) when (exception is InvalidOperationException || exception is ArgumentOutOfRangeException || exception is InvalidCastException)
            {
                this.output.WriteLine("error: " + exception.Message);
            }
        }

        /// <summary>
        /// Finds a control by its number in the dialog's list, by its own text, or by the text of
        /// the label just before it.
        /// </summary>
        private Control Find(Form form, string target, Func<Control, bool> kind)
        {
            List<Control> controls = Flatten(form).ToList();
            if (int.TryParse(target, out int index) && index >= 1 && index <= controls.Count)
            {
                return controls[index - 1];
            }

            string Clean(string text) => (text ?? string.Empty).Replace("&", string.Empty).TrimEnd(':', ' ');
            Control match = controls.FirstOrDefault(c => kind(c) && string.Equals(Clean(c.Text), Clean(target), StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }

            int label = controls.FindIndex(c => c is Label && string.Equals(Clean(c.Text), Clean(target), StringComparison.OrdinalIgnoreCase));
            match = label >= 0 ? controls.Skip(label + 1).FirstOrDefault(kind) : null;
            return match ?? throw new InvalidOperationException("no such control: " + target);
        }

        /// <summary>
        /// Gets the text of a message box, which Mono's message box paints rather than holding in
        /// a label.
        /// </summary>
        private static string MessageText(Form form)
        {
            return form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(form) as string;
        }

        private static IEnumerable<Control> Flatten(Control parent)
        {
            foreach (Control control in parent.Controls.Cast<Control>())
            {
                yield return control;
                foreach (Control child in Flatten(control))
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(node => new[] { node }.Concat(Nodes(node.Nodes)));
        }

        private static string Shorten(string text)
        {
            text = (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            return text.Length > 70 ? text.Substring(0, 67) + "..." : text;
        }
    }
}
