using CalvaDex.Exceptions;
using Shared;
using Xunit;

namespace CalvaDex.Tests
{
    public class ErrorCodeTests
    {
        [Fact]
        public void MigrationErrorCodesGiveTheCodesThePiecesThrowTheirText()
        {
            Loggers.Ensure();
            // The launcher creates the module's registry once at start-up.
            new MigrationErrorCodes();

            Assert.Equal("Gathering Old PC drive information failed", new CdmException(2604, false).Message);
            Assert.Equal("Trying to view folder tree details for an access denied path", new CdmException(2952, false).Message);
            Assert.StartsWith("Start FileChannelServer failed", new CdmException(2967, "Failed to start server for drive C", false).Message);
        }
    }
}
