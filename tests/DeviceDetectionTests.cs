/*
 * Checks that starting detection announces only the bound device and saves its default command,
 * and that Start throws on definitions it cannot load but not on duplicate IDs.
 */
using System;
using System.Linq;
using NationalInstruments.Internal.Uixml;
using Xunit;

namespace NationalInstruments.Devmon.Tests
{
    [Collection("Devmon")]
    public class DeviceDetectionTests
    {
        private readonly DevmonFixture _fixture;

        public DeviceDetectionTests(DevmonFixture fixture)
        {
            _fixture = fixture;
            // xUnit builds a new instance per test, so each test starts with no stored user
            // settings.
            DevmonFixture.ResetSettings();
        }

        [Fact]
        public void StartAnnouncesBoundDevicesAndSavesTheirDefaultCommand()
        {
            // Dev2's model number 999 matches no binding, so only Dev1 is announced.
            Assert.Equal(new[] { "Added Dev1" }, _fixture.StartupEvents);
            var device = _fixture.Device("Dev1");
            Assert.Equal("Bound \"Dev1\"", device.DisplayName);

            NotificationManager.Instance.RefreshPropertyBags();
            Assert.Equal(1, _fixture.FirstRefreshCount);

            // UIManager loads each bound device's definition once the first refresh completes.
            device.BeginLoadItemDefinition(null);
            // Not installed is left out: its AppID has no registry key, so no valid launch path is
            // found.
            Assert.Equal(new[] { "Configure", "Manual", "Relative" }, device.Commands.Select(command => command.Caption));
            // Of the RunAsDefault commands the highest weight wins, and the first on a tie.
            Assert.Equal("demo.documentation", device.SavedCommandID);
            // Configure weighs 1, Manual and Relative 5 each; Manual wins the tie by coming first.
            Assert.Equal("Manual", device.SavedCommandName);
        }

        [Fact]
        public void StartStopsOnDefinitionsItCannotLoadAndGoesOnPastDuplicateIDs()
        {
            try
            {
                // A DOCTYPE is refused before any parsing, as Error_XmlDisallowed.
                _fixture.WriteDefinition(XmlItemManager.BindingsFile, "<!DOCTYPE Bindings []><Bindings />");
                Assert.Equal("Unable to load UIXML Bindings", Assert.Throws<Exception>(() => NotificationManager.Instance.Start()).Message);

                _fixture.WriteDefinitions();
                _fixture.WriteDefinition(XmlItemManager.SharedTemplatesFile, "<Templates>");
                Assert.Equal("Unable to load Shared Templates Bindings", Assert.Throws<Exception>(() => NotificationManager.Instance.Start()).Message);

                _fixture.WriteDefinitions();
                _fixture.WriteDefinition(XmlItemManager.BindingsFile, "<Bindings><Binding ID='twice' /><Binding ID='twice' /></Bindings>");
                // Two bindings sharing an ID report Error_DuplicateIDInDefinition, and Start goes
                // on without throwing.
                NotificationManager.Instance.Start();
            }
            finally
            {
                // Restores the definitions so later tests in the collection load them.
                _fixture.WriteDefinitions();
                NotificationManager.Instance.Start();
            }
        }
    }
}
