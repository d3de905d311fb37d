/*
 * Runs the demo device's commands through the fixture's script and checks the arguments the script
 * writes and which command ID stays saved for the device. The constructor saves demo.documentation
 * as the baseline and deletes the arguments file. As a result, each launch can be detected by the
 * file appearing, and a launch that fails or is not remembered shows up as the saved ID staying at
 * demo.documentation.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace NationalInstruments.Devmon.Tests
{
    [Collection("Devmon")]
    public class RunningCommandTests
    {
        private readonly DevmonFixture _fixture;
        private readonly DeviceViewModel _device;

        public RunningCommandTests(DevmonFixture fixture)
        {
            _fixture = fixture;
            DevmonFixture.ResetSettings();
            _device = fixture.Device("Dev1");
            // Saves the definition's default, demo.documentation, as the device's command.
            _device.BeginLoadItemDefinition(null);
            // This removes output from an earlier test, so WaitForArguments only finds what this
            // test's launch writes.
            File.Delete(fixture.ArgumentsFile);
        }

        [Fact]
        public void ALaunchStartsItsProgramWithTheDevicesValuesAndIsRememberedOnlyWhenAsked()
        {
            // A false second argument launches the command without saving it, which the next two
            // assertions confirm.
            Assert.True(Command("demo.configure").RunCommand(_device.Bag, false));
            // The device name Dev1 and serial S1 are filled into the command's arguments.
            Assert.Equal("--device Dev1 --serial S1", WaitForArguments());
            Assert.Equal("demo.documentation", _device.SavedCommandID);

            Assert.True(Command("demo.configure").RunCommand(_device.Bag, true));
            Assert.Equal("demo.configure", _device.SavedCommandID);

            // The old output is deleted so that the wait below reads output written by the saved
            // command, not by the earlier launch.
            File.Delete(_fixture.ArgumentsFile);
            Assert.True(_device.RunSavedCommand());
            Assert.Equal("--device Dev1 --serial S1", WaitForArguments());
        }

        [Fact]
        public void ALaunchThatDoesNotStartIsNotRemembered()
        {
            var command = Command("demo.configure");
            var moved = _fixture.ScriptPath + ".moved";
            // With the script moved away the program cannot start. The finally block moves it back
            // because the other tests launch the same script.
            File.Move(_fixture.ScriptPath, moved);
            try
            {
                Assert.False(command.RunCommand(_device.Bag, true));
                Assert.Equal("demo.documentation", _device.SavedCommandID);
            }
            finally
            {
                File.Move(moved, _fixture.ScriptPath);
            }
        }

        [Fact]
        public void ABrowseToARelativeUrlFailsAndIsNotRemembered()
        {
            // A relative URL fails even when remembering is requested, and the saved command stays
            // unchanged.
            Assert.False(Command("demo.relative").RunCommand(_device.Bag, true));
            Assert.Equal("demo.documentation", _device.SavedCommandID);
        }

        [Fact]
        public void RunSavedCommandWithNothingSavedRunsNothing()
        {
            SettingsManager.Instance.RemoveSavedCommand(_device.ModelNumber, _device.Serial);

            Assert.False(_device.RunSavedCommand());
        }

        private CommandViewModel Command(string id)
        {
            // Single throws if the ID is missing or appears more than once among the device's
            // commands.
            return _device.Commands.Single(command => command.CommandDefinition.ID == id);
        }

        private string WaitForArguments()
        {
            // Polls up to 100 times at 50 ms, about five seconds. If the file never appears,
            // ReadAllText throws and the test fails.
            for (var tries = 0; tries < 100 && !File.Exists(_fixture.ArgumentsFile); tries++)
            {
                Thread.Sleep(50);
            }
            // The extra wait gives the script time to finish writing after the file first appears.
            // Trim drops the trailing newline.
            Thread.Sleep(50);
            return File.ReadAllText(_fixture.ArgumentsFile).Trim();
        }
    }
}
