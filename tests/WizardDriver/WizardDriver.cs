using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace CY8CKIT149Installer.Tests
{
    /// <summary>
    /// Runs CY8CKIT149Installer.exe (beside this program) through its own Program.Main and works
    /// its windows as a user would. WIZARD_STEPS lists the steps, separated by ';', each
    /// "page text>control text": once a window shows a control (or title, or message) whose text
    /// contains the page text,
    /// the control with that text is clicked (a button or link) or checked (a radio button or
    /// check box; "!text" unchecks it; "?text" only makes sure that no such control is shown;
    /// "#name" checks the package row of that name in a package tree, "#!name" unchecks it,
    /// "@name" selects it; "=text" only waits until a control reads text exactly). A step that does not come within two minutes ends the run with exit code 99.
    /// The process ends with the installer's exit code.
    /// </summary>
    public static class WizardDriver
    {
        public static void Main(string[] args)
        {
            Assembly installer = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CY8CKIT149Installer.exe"));
            Thread driver = new Thread(Drive);
            driver.IsBackground = true;
            driver.Start(Environment.GetEnvironmentVariable("WIZARD_STEPS") ?? string.Empty);
            installer.EntryPoint.Invoke(null, new object[] { args });
        }

        private static void Drive(object steps)
        {
            foreach (string step in ((string)steps).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = step.Split(new char[] { '>' }, 2);
                DateTime end = DateTime.Now.AddMinutes(2);
                while (!TryStep(parts[0], parts[1]))
                {
                    if (DateTime.Now > end)
                    {
                        string shown = string.Empty;
                        foreach (Form form in Application.OpenForms) shown += Dump(form);
                        Console.WriteLine("wizard: no step " + step + " in " + shown);
                        Environment.Exit(99);
                    }
                    Thread.Sleep(200);
                }
                Console.WriteLine("wizard: " + step);
                Thread.Sleep(300);
            }
        }

        private static bool TryStep(string page, string control)
        {
            System.Collections.Generic.List<Form> forms = new System.Collections.Generic.List<Form>();
            try
            {
                foreach (Form open in Application.OpenForms) forms.Add(open);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            foreach (Form form in forms)
            {
                bool done = false;
                try
                {
                    form.Invoke(new MethodInvoker(delegate
                    {
                        if (!form.Text.Contains(page) && !Message(form).Contains(page) && (Find(form, page, false) == null)) return;
                        if (control.StartsWith("#") || control.StartsWith("@"))
                        {
                            done = CheckRow(form, control.TrimStart('#', '!', '@'), control.StartsWith("@") ? (bool?)null : !control.StartsWith("#!"));
                            return;
                        }
                        if (control.StartsWith("="))
                        {
                            done = Shows(form, control.Substring(1));
                            return;
                        }
                        Control target = Find(form, control.TrimStart('!', '?'), true);
                        if (control.StartsWith("?"))
                        {
                            if (target != null) throw new InvalidOperationException("shown: " + control);
                            done = true;
                            return;
                        }
                        if (target == null) return;
                        if (target is RadioButton) ((RadioButton)target).Checked = true;
                        else if (target is CheckBox) ((CheckBox)target).Checked = !control.StartsWith("!");
                        // A click may open a message box and wait for it: it runs after this call.
                        else if (target is Button) form.BeginInvoke(new MethodInvoker(delegate { Raise(target, "OnClick", EventArgs.Empty); }));
                        else if (target is LinkLabel) form.BeginInvoke(new MethodInvoker(delegate { Raise(target, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(((LinkLabel)target).Links[0])); }));
                        else return;
                        done = true;
                    }));
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("wizard: " + e.GetBaseException());
                    Environment.Exit(98);
                }
                catch (Exception)
                {
                    // The window closed meanwhile.
                }
                if (done) return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the check box cell (column 2) of the tree row whose column 1 reads name, or with
        /// check null selects that row.
        /// </summary>
        private static bool CheckRow(Control parent, string name, bool? check)
        {
            foreach (Control child in parent.Controls)
            {
                if ((child is TreeView) && CheckRow(((TreeView)child).Nodes, name, check)) return true;
                if (CheckRow(child, name, check)) return true;
            }
            return false;
        }

        private static bool CheckRow(TreeNodeCollection nodes, string name, bool? check)
        {
            foreach (TreeNode node in nodes)
            {
                PropertyInfo cells = node.GetType().GetProperty("Item");
                object label = cells.GetValue(node, new object[] { 1 });
                object cell = cells.GetValue(node, new object[] { 2 });
                if ((((string)label.GetType().GetProperty("Text").GetValue(label, null)) == name) && (check == null))
                {
                    node.TreeView.SelectedNode = node;
                    return true;
                }
                if ((((string)label.GetType().GetProperty("Text").GetValue(label, null)) == name) && (cell.GetType().GetProperty("Checked") != null))
                {
                    cell.GetType().GetProperty("Checked").SetValue(cell, check, null);
                    return true;
                }
                if (CheckRow(node.Nodes, name, check)) return true;
            }
            return false;
        }

        /// <summary>
        /// A click as the control's own handler sees it, also while the window is being shown.
        /// </summary>
        private static void Raise(Control target, string handler, EventArgs args)
        {
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { args.GetType() }, null).Invoke(target, new object[] { args });
        }

        /// <summary>
        /// The text of a message box, which Mono keeps in a field of its own.
        /// </summary>
        private static string Message(Control form)
        {
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return (text == null) ? string.Empty : (string)text.GetValue(form);
        }

        private static string Dump(Control control)
        {
            string text = Environment.NewLine + control.GetType().Name + " [" + control.Text + "] " + Message(control);
            foreach (Control child in control.Controls)
            {
                text += Dump(child).Replace(Environment.NewLine, Environment.NewLine + "  ");
            }
            return text;
        }
        private static bool Shows(Control parent, string text)
        {
            foreach (Control child in parent.Controls)
            {
                if ((child.Visible && (child.Text == text)) || Shows(child, text)) return true;
            }
            return false;
        }

        private static Control Find(Control parent, string text, bool exact)
        {
            foreach (Control child in parent.Controls)
            {
                if (child.Visible && (exact ? (child.Text.Replace("&", string.Empty) == text && child.Enabled && (child is ButtonBase || child is LinkLabel)) : child.Text.Contains(text)))
                {
                    return child;
                }
                Control found = Find(child, text, exact);
                if (found != null) return found;
            }
            return null;
        }
    }
}
