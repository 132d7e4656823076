using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using AnyI2C;
using Xunit;

// The panels are modal forms on one display: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace I2CS.Tests
{
    // Opens a plug-in's panel through its MyGUI.Show, as the host does, and drives the real dialog.
    public class Panel
    {
        public Form Form;
        public string Log;
        public bool ErrorShown;

        // Once the panel is idle, runs act (a Read by default), notes whether the error banner
        // shows, and closes the panel. Log is what the link printed meanwhile.
        public Panel(GuiInterface gui, Link link, Action<Panel> act = null)
        {
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Exception failed = null;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Application.Idle -= idle;
                Form = Application.OpenForms[Application.OpenForms.Count - 1];
                Keep(Form);
                try
                {
                    (act ?? (p => p.Read()))(this);
                    ErrorShown = Get<Label>("_ERROR").Visible;
                }
                catch (Exception x) { failed = x; }
                Form.Close();
            };
            Application.Idle += idle;
            gui.Show(link);
            Log = log.ToString();
            if (failed != null) ExceptionDispatchInfo.Capture(failed).Throw();
        }

        // The panel's controls by name, kept as they leave the form when Show disposes it.
        private readonly Dictionary<string, Control> Controls = new Dictionary<string, Control>();

        private void Keep(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                Controls[c.Name] = c;
                Keep(c);
            }
        }

        public T Get<T>(string name) where T : Control { return (T)Controls[name]; }

        public void Read() { Get<Button>("btnReadCh0").PerformClick(); }
    }
}
