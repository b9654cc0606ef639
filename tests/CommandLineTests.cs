namespace Zalbevan.Tests
{
    using Xunit;

    public class CommandLineTests
    {
        [Fact]
        public void ParsesCommandAndOptions()
        {
            var commandLine = new CommandLine(new[] { "Pack", "-input=a=b", "-OUTPUT = out.lplug4", "-silent", "stray" });

            Assert.Equal("pack", commandLine.Command);
            Assert.Equal("a=b", commandLine.GetOptionValue("input"));
            Assert.Equal("out.lplug4", commandLine.GetOptionValue("output"));
            Assert.True(commandLine.HasOption("silent"));
            Assert.False(commandLine.OptionHasValue("silent"));
            Assert.False(commandLine.HasOption("stray"));
        }

        [Fact]
        public void LeadingOptionMeansNoCommand()
        {
            var commandLine = new CommandLine(new[] { "-path=x" });

            Assert.False(commandLine.HasCommand);
            Assert.Equal("x", commandLine.GetOptionValue("path"));
        }
    }
}
