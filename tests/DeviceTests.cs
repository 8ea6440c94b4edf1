using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ASCOM.DeviceInterface;
using Xunit;

namespace ASCOM.MiroTo.Tests
{
    // Each test connects a new Rotator to the device stand-in, which run.sh starts behind
    // /dev/ttyUSB47, and disconnects it at the end.
    public abstract class ConnectedRotator : IDisposable
    {
        protected readonly IRotatorV3 rotator = new Rotator();

        protected ConnectedRotator()
        {
            rotator.Connected = true;
            Assert.True(rotator.Connected);
            // A Position read may have stored the reverse flag as "true".
            rotator.Reverse = false;
        }

        public void Dispose() => rotator.Connected = false;

        // The degrees the device turned last, from its log.
        protected static double LastTurn() =>
            double.Parse(File.ReadLines(Environment.GetEnvironmentVariable("MIROTO_DEVICE_LOG")).Last().Split(' ')[1], CultureInfo.InvariantCulture);

        /// <summary>
        /// C# % keeps the dividend's sign, so 360 is added: Wrap(-2) gives 358, and Wrap(370) gives
        /// 10.
        /// </summary>
        protected static double Wrap(double angle) => (angle % 360 + 360) % 360;
    }

    // The driver's jobs.
    public class DeviceTests : ConnectedRotator
    {
        [Fact]
        public void ConnectFindsTheDeviceAndDisconnects()
        {
            Assert.Equal("Device Firmware : Stand-in 1.0", rotator.DriverInfo);
            rotator.Connected = false;
            Assert.False(rotator.Connected);
        }

        [Fact]
        public void Move()
        {
            float start = rotator.Position;
            // Under a culture with a decimal comma, the device's dotted distance reads the same.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            rotator.Move(3);
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(3, LastTurn());
            Assert.Equal(Wrap(start + 3), rotator.Position, 2);
        }

        [Fact]
        public void MoveAbsolute()
        {
            // Sync sets the position to 10 without turning, so reaching 13 needs a 3° turn.
            rotator.Sync(10);
            rotator.MoveAbsolute(13);
            Assert.Equal(3, LastTurn());
            Assert.Equal(13, rotator.Position, 2);
        }

        [Fact]
        public void MoveMechanical()
        {
            float start = rotator.MechanicalPosition;
            // For example, with start 50, Position reads 150 and MechanicalPosition stays 50. The
            // mechanical target 52 needs a 2° turn, which leaves Position at 152.
            rotator.Sync(start + 100);
            rotator.MoveMechanical(start + 2);
            Assert.Equal(2, LastTurn());
            Assert.Equal(Wrap(start + 2), rotator.MechanicalPosition, 2);
            // The sync offset stays.
            Assert.Equal(Wrap(start + 102), rotator.Position, 2);
        }

        [Fact]
        public void HaltEndsAMoveShortOfItsTarget()
        {
            float start = rotator.Position;
            new Thread(() =>
            {
                Thread.Sleep(500);
                rotator.Halt();
            }).Start();
            rotator.Move(10);
            Assert.InRange(LastTurn(), 1, 9);
            // The reported position follows the degrees actually turned, not the 10 asked for.
            Assert.Equal(Wrap(start + LastTurn()), rotator.Position, 2);
        }

        [Fact]
        public void ReverseTurnsTheOtherWay()
        {
            float start = rotator.Position;
            rotator.Reverse = true;
            rotator.Move(3);
            // Reversed, the motor turns -3 while Position still advances by 3.
            Assert.Equal(-3, LastTurn());
            Assert.Equal(Wrap(start + 3), rotator.Position, 2);
        }

        [Fact]
        public void ChangeOfDirectionAddsTheBacklash()
        {
            float start = rotator.Position;
            rotator.Move(2);
            rotator.Move(-2);
            // After +2, the -2 move changes direction, so the motor turns 2.5°, 0.5 more than
            // asked. Position still returns to start.
            Assert.Equal(-2.5, LastTurn());
            Assert.Equal(start, rotator.Position, 2);
        }

        [Fact]
        public void NewRotatorStartsFromTheSavedPosition()
        {
            rotator.Move(2);
            rotator.Connected = false;
            float saved = rotator.Position;
            rotator.Sync(saved + 100);
            // A new Rotator reads the position saved at disconnect, not the later Sync on the old
            // one.
            Assert.Equal(saved, new Rotator().Position, 2);
        }
    }
}
