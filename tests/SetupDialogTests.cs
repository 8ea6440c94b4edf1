/*
 * Drives the setup dialog from a helper thread, because the test thread sits in SetupDialog until
 * the click closes the dialog. The helper polls Application.OpenForms every 50 ms until a
 * SetupDialogForm is visible. It then sets the port and trace controls and clicks a button through
 * Invoke on the dialog's thread. Results are read back from the Profile under driver id
 * "ASCOM.MiroTo.Rotator".
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using Xunit;

namespace ASCOM.MiroTo.Tests
{
    public class SetupDialogTests
    {
        internal static readonly Profile profile = new Profile { DeviceType = "Rotator" };

        /// <summary>
        /// Reads a value from the driver's root subkey; a name with no line gives null.
        /// </summary>
        internal static string Stored(string name) => profile.GetValue("ASCOM.MiroTo.Rotator", name, "", null);

        // Opens the dialog, sets port 5 and Trace, and presses the button.
        static void SetUp(string button)
        {
            IRotatorV3 rotator = new Rotator();
            new Thread(() =>
            {
                Form dialog;
                while ((dialog = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault()) == null || !dialog.Visible)
                    Thread.Sleep(50);
                // Controls["portNumber"] finds a control by its Name. Invoke runs these steps on
                // the thread that owns the dialog.
                dialog.Invoke(new Action(() =>
                {
                    ((NumericUpDown)dialog.Controls["portNumber"]).Value = 5;
                    ((CheckBox)dialog.Controls["chkTrace"]).Checked = true;
                    ((Button)dialog.Controls[button]).PerformClick();
                }));
            }).Start();
            rotator.SetupDialog();
        }

        [Fact]
        public void OkStoresThePortAndTrace()
        {
            SetUp("cmdOK");
            // Port number 5 is stored as "COM5", and the checked box as bool's text "True".
            Assert.Equal("COM5", Stored("COM Port"));
            Assert.Equal("True", Stored("Trace Level"));
        }

        [Fact]
        public void CancelChangesNothing()
        {
            // Known values are written first, so the test can tell they stayed even though the
            // dialog was set to port 5 with trace on.
            profile.WriteValue("ASCOM.MiroTo.Rotator", "COM Port", "COM1");
            profile.WriteValue("ASCOM.MiroTo.Rotator", "Trace Level", "False");
            SetUp("cmdCancel");
            Assert.Equal("COM1", Stored("COM Port"));
            Assert.Equal("False", Stored("Trace Level"));
        }
    }
}
