/*
 * Opens a real AddDataSourceDialog and, right after construction, collects its text boxes, combo
 * boxes and panels by walking the control tree parent first, then exposes fixed positions in those
 * lists under readable names. Those positions depend on the order in which the dialog adds its
 * controls. Run hooks the Shown event so that test actions happen inside the modal loop. It then
 * makes sure ShowDialog returns, and passes any failure back to the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace SyteTro.VantageBridge.Tests
{
    /// <summary>
    /// Shows a real AddDataSourceDialog modally and reaches its controls through Controls, in the
    /// order the dialog adds them.
    /// </summary>
    internal sealed class DialogDriver
    {
        public readonly AddDataSourceDialog Dialog;
        /// <summary>
        /// These lists are captured once, in the constructor, so controls the dialog creates later
        /// are not reachable here.
        /// </summary>
        private readonly List<TextBox> boxes;
        private readonly List<ComboBox> combos;
        private readonly List<Panel> panels;

        public DialogDriver(string folder, StreamItem existingItem = null)
        {
            Dialog = new AddDataSourceDialog(folder, existingItem);
            boxes = All<TextBox>(Dialog);
            combos = All<ComboBox>(Dialog);
            panels = All<Panel>(Dialog);
        }

        /// <summary>
        /// The skipped indices (3 to 6, 11) are text boxes that the tests do not use.
        /// </summary>
        public TextBox StreamName => boxes[0];
        public TextBox WatermarkCol => boxes[1];
        public TextBox ControlTotal => boxes[2];
        public TextBox SqlQuery => boxes[7];
        public TextBox OdbcConnString => boxes[8];
        public TextBox OdbcQuery => boxes[9];
        public TextBox FilePath => boxes[10];
        public TextBox ApiUrl => boxes[12];

        public ComboBox Cube => combos[0];
        public ComboBox SourceType => combos[1];
        public ComboBox OdbcDsn => combos[4];
        public ComboBox Delimiter => combos[5];

        /// <summary>The SQL, ODBC, file and API connector panels.</summary>
        public Panel[] ConnectorPanels => panels.Skip(3).ToArray();

        /// <summary>
        /// Single looks only at top-level labels, so it throws if the dialog ever has more than one
        /// of them.
        /// </summary>
        public Label TestResult => Dialog.Controls.OfType<Label>().Single();

        public void Click(string buttonText)
        {
            // Single throws if no button, or more than one, has this text.
            All<Button>(Dialog).Single(b => b.Text == buttonText).PerformClick();
        }

        /// <summary>
        /// Runs act once the dialog is shown, closes it if act left it open, and rethrows what act
        /// threw.
        /// </summary>
        public DialogResult Run(Action act)
        {
            Exception failure = null;
            // Each call adds another handler, so a driver's Run is meant to be called once.
            Dialog.Shown += (s, e) =>
            {
                try { act(); } catch (Exception ex) { failure = ex; }
                // Without this, an act that leaves the dialog open would keep ShowDialog blocked;
                // closing a modal form this way returns Cancel.
                if (Dialog.DialogResult == DialogResult.None) Dialog.Close();
            };
            DialogResult result = Dialog.ShowDialog();
            // ExceptionDispatchInfo rethrows with the original stack trace, so assertion failures
            // inside act point at the test line.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            return result;
        }

        /// <summary>
        /// The walk is pre-order, parent before its descendants, and that order fixes the indices
        /// used above.
        /// </summary>
        private static List<T> All<T>(Control root) where T : Control
        {
            var found = new List<T>();
            foreach (Control child in root.Controls)
            {
                if (child is T match) found.Add(match);
                found.AddRange(All<T>(child));
            }
            return found;
        }
    }
}
