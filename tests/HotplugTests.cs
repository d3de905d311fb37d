/*
 * Drives the shared fixture through device refreshes and checks the add, remove and change events
 * it reports and the view model it keeps for each device name. A refresh with a property string
 * plugs a device in or updates it, and a refresh with null unplugs it. Each test removes the
 * device it added before ending, the last two in a finally block so that a failed assertion does
 * not leave the device behind for other tests in the Devmon collection.
 */
using Xunit;

namespace NationalInstruments.Devmon.Tests
{
    [Collection("Devmon")]
    public class HotplugTests
    {
        private readonly DevmonFixture _fixture;

        public HotplugTests(DevmonFixture fixture)
        {
            _fixture = fixture;
            // xUnit builds a new instance for every test, so the settings are reset before each
            // test and not once per class.
            DevmonFixture.ResetSettings();
        }

        [Fact]
        public void ADevicePluggedInIsAnnouncedAndOneUnpluggedIsRemoved()
        {
            _fixture.Refresh("Dev3", "ModelName='Bound' ModelNumber='100' SerialNumber='S3'");
            // The assertions expect Events to hold only what the latest Refresh raised, not a
            // running history.
            Assert.Equal(new[] { "Added Dev3" }, _fixture.Events);

            _fixture.Refresh("Dev3", null);
            Assert.Equal(new[] { "Removed Dev3" }, _fixture.Events);
        }

        [Fact]
        public void ADeviceThatStopsBindingIsRemovedAndComesBackAsTheSameViewModel()
        {
            const string bound = "ModelName='Bound' ModelNumber='100' SerialNumber='S4'";
            _fixture.Refresh("Dev4", bound);
            var device = _fixture.Device("Dev4");
            try
            {
                // Only the model number changes, from 100 to 101, and the expected removal shows
                // that the device no longer binds with it.
                _fixture.Refresh("Dev4", "ModelName='Bound' ModelNumber='101' SerialNumber='S4'");
                Assert.Equal(new[] { "Removed Dev4" }, _fixture.Events);

                _fixture.Refresh("Dev4", bound);
                // Binding again raises an add followed by a change, and the next assertion
                // requires the instance from before the removal to be reused.
                Assert.Equal(new[] { "Added Dev4", "Changed Dev4" }, _fixture.Events);
                Assert.Same(device, _fixture.Device("Dev4"));
            }
            finally
            {
                _fixture.Refresh("Dev4", null);
            }
        }

        [Fact]
        public void ADeviceWithoutAModelNumberIsAnnouncedWithModelNumberZero()
        {
            try
            {
                _fixture.Refresh("Dev5", "ModelName='NoNumber' SerialNumber='S5'");

                Assert.Equal(new[] { "Added Dev5" }, _fixture.Events);
                // When ModelNumber is absent from the properties, the device still appears and
                // reads back 0.
                Assert.Equal(0u, _fixture.Device("Dev5").ModelNumber);
            }
            finally
            {
                _fixture.Refresh("Dev5", null);
            }
        }
    }
}
