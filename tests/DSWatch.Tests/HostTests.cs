using EnvDTE;
using VSHost;
using Xunit;

namespace DSWatch.Tests
{
    public class HostTests
    {
        [Fact]
        public void LoadRegistersTheCommandAtTheTopOfTheCodeWindowAndSurvivesASecondLoad()
        {
            Host host = new Host("Form1.cs", "ds");
            host.Load(new Connect());
            // The second load, with a fresh add-in, must neither throw on the name the first
            // registered nor add a second command or control.
            host.Load(new Connect());

            NamedCommand command = Assert.Single(host.Commands);
            Assert.Equal("DSWatch.Connect.DSWatchNode", command.Name);
            Assert.Equal("DataSet Quick Watch", command.ButtonText);
            Assert.Equal(new[] { "DSWatch.Connect.DSWatchNode" }, host.Bars["Code Window"].Controls);
        }

        [Fact]
        public void CommandIsHiddenInDesignModeAndEnabledWhileDebugging()
        {
            Host host = new Host("Form1.cs", "ds");
            Connect addIn = new Connect();
            host.Load(addIn);
            // The DSWatchNode command must be hidden in design mode and enabled in both break and
            // run modes.
            vsCommandStatus hidden = vsCommandStatus.vsCommandStatusUnsupported | vsCommandStatus.vsCommandStatusInvisible;
            vsCommandStatus enabled = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;

            Assert.Equal(hidden, host.QueryStatus(addIn, "DSWatch.Connect.DSWatchNode"));
            foreach (dbgDebugMode mode in new[] { dbgDebugMode.dbgBreakMode, dbgDebugMode.dbgRunMode })
            {
                host.CurrentMode = mode;
                Assert.Equal(enabled, host.QueryStatus(addIn, "DSWatch.Connect.DSWatchNode"));
                // Any other command name stays hidden whatever the mode.
                Assert.Equal(hidden, host.QueryStatus(addIn, "DSWatch.Connect.Other"));
            }
        }
    }
}
