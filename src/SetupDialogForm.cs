/*
 * Builds a small setup dialog in code for the COM port number and the trace flag. Its controls
 * start from the driver's current values; only the OK button copies them back into the static
 * port, the driver's comPort and the trace logger, after which the driver saves them.
 */
using System.Linq;
using System.Windows.Forms;
using ASCOM.Utilities;

namespace ASCOM.MiroTo
{
    public class SetupDialogForm : Form
    {
        /// <summary>The COM port number, read by the Connected setter.</summary>
        public static int port;

        private readonly NumericUpDown portNumber = new NumericUpDown { Name = "portNumber", Maximum = 255, Left = 100, Top = 12, Width = 60 };
        private readonly CheckBox chkTrace = new CheckBox { Name = "chkTrace", Text = "Trace", Left = 12, Top = 42 };

        public SetupDialogForm(TraceLogger tl)
        {
            Text = "MiroTo Setup";
            ClientSize = new System.Drawing.Size(180, 110);
            // Keeps only the digits of comPort: "COM12" becomes 12, and a name with no digits
            // shows 0. comPort must already be set, as ReadProfile does in the Rotator
            // constructor.
            string digits = new string(Rotator.comPort.Where(char.IsDigit).ToArray());
            portNumber.Value = digits == "" ? 0 : int.Parse(digits);
            chkTrace.Checked = tl.Enabled;
            var cmdOK = new Button { Name = "cmdOK", Text = "OK", DialogResult = DialogResult.OK, Left = 12, Top = 75 };
            var cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 95, Top = 75 };
            // Runs only for OK, so Cancel leaves port, comPort and the trace flag unchanged.
            cmdOK.Click += (sender, e) =>
            {
                port = (int)portNumber.Value;
                Rotator.comPort = "COM" + port;
                tl.Enabled = chkTrace.Checked;
            };
            Controls.AddRange(new Control[] { new Label { Text = "COM port", Left = 12, Top = 14, Width = 80 }, portNumber, chkTrace, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
        }
    }
}
