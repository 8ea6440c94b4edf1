/*
 * Checks the Form1 window that is open while the rotator is connected. Its text boxes are read
 * through Invoke on the window's own thread. Window() needs exactly one open Form1, since Single
 * throws otherwise.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ASCOM.MiroTo.Tests
{
    // The status window that Connected shows.
    public class StatusWindowTests : ConnectedRotator
    {
        static Form1 Window() => Application.OpenForms.OfType<Form1>().Single();

        static string Shown(string textBox) => (string)Window().Invoke(new System.Func<string>(() => Window().Controls[textBox].Text));

        [Fact]
        public void ShowsBothPositions()
        {
            rotator.Sync(20);
            rotator.Move(2);
            // Waits before reading, giving the window time to show the new values.
            Thread.Sleep(500);
            Assert.Equal("22", Shown("txtpositiontarget"));
            // The box should show MechanicalPosition as a double, formatted in the current
            // culture.
            Assert.Equal(((double)rotator.MechanicalPosition).ToString(), Shown("txtpositionmechanical"));
        }

        [Fact]
        public void GoToZeroTurnsBackOnTheNextPositionRead()
        {
            rotator.Sync(0);
            rotator.Move(2);
            // After the click, the next Position read should turn the motor back 2° and report 0.
            Window().Invoke(new System.Action(() => ((Button)Window().Controls["button1"]).PerformClick()));
            Assert.Equal(0, rotator.Position);
            Assert.Equal(-2, LastTurn());
        }

        [Fact]
        public void DisconnectCallsTheWindowOnItsOwnThread()
        {
            rotator.Move(2);
            // As under a debugger, a call into the window from another thread throws.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                // Cross-thread checks are on, so this disconnect from the test thread succeeds
                // only if the window is reached on its own thread.
                rotator.Connected = false;
            }
            finally
            {
                // The flag is reset even on failure, so later tests run with checks off.
                Control.CheckForIllegalCrossThreadCalls = false;
            }
            Assert.False(rotator.Connected);
        }
    }
}
