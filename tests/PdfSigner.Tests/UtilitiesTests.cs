using PdfSigner;
using Xunit;

namespace PdfSigner.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void IsNumericSplitsLongNumbersIntoChunks()
        {
            Assert.True(Utilities.IsNumeric("123456789012"));
            Assert.False(Utilities.IsNumeric("1234567890ab"));
        }
    }
}
