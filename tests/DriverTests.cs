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
    }
}
