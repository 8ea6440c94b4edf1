using System;
using System.Globalization;
using ASCOM.DeviceInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASCOM.MiroTo.Tests
{
    // What the driver does without a device.
    public class DriverTests
    {
        [Fact]
        public void RegisterThenUnregisterWithTheProfile()
        {
            // The registered description is the driver's value under the empty name.
            Rotator.RegisterASCOM(typeof(Rotator));
            Assert.Equal("MiroTo Lite V4.3", SetupDialogTests.Stored(""));
            Rotator.UnregisterASCOM(typeof(Rotator));
            Assert.Null(SetupDialogTests.Stored(""));
        }

        [Fact]
        public void CommandsNeedAConnectionAndActionsAreNotImplemented()
        {
            IRotatorV3 rotator = new Rotator();
            Assert.Throws<NotConnectedException>(() => rotator.CommandBlind("x", false));
            Assert.Throws<ActionNotImplementedException>(() => rotator.Action("x", ""));
        }

        [Fact]
        public void SyncWrapsIntoOneTurn()
        {
            IRotatorV3 rotator = new Rotator();
            rotator.Sync(370);
            Assert.Equal(10, rotator.Position);
            Assert.Equal(10, rotator.TargetPosition);
        }

        [Fact]
        public void PositionReadBeforeConnectingKeepsTheStoredSettings()
        {
            SetupDialogTests.profile.WriteValue("ASCOM.MiroTo.Rotator", "false", "false");
            // A new session, in its own domain so that nothing has set the reverse coefficient
            // yet, under a culture with a decimal comma.
            AppDomain session = AppDomain.CreateDomain("session", null, AppDomain.CurrentDomain.SetupInformation);
            session.DoCallBack(ReadPositionUnderACommaCulture);
            AppDomain.Unload(session);
            Assert.Equal("false", SetupDialogTests.Stored("false"));
            Assert.Equal("0.5", SetupDialogTests.Stored("0.5"));
        }

        static void ReadPositionUnderACommaCulture()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            _ = new Rotator().Position;
        }
    }
}
