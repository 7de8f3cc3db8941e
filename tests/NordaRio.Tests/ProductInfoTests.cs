/*
 * Checks that getINIValue finds a key given with its "=" in any case, whether the key sits on the
 * first line or further down, and returns the text after it.
 */
using System.IO;
using Xunit;

namespace NordaRio.Tests
{
    public class ProductInfoTests
    {
        [Fact]
        public void GetINIValueFindsKeysMidFileAndAtItsStart()
        {
            string ini = Path.GetTempFileName();
            try
            {
                File.WriteAllText(ini, "FIRST=one\r\nSECOND=two\r\n");
                // "second=" matches the line SECOND=two, so the match ignores case.
                Assert.Equal("two", new ProductInfo().getINIValue(ini, "second="));
                Assert.Equal("one", new ProductInfo().getINIValue(ini, "FIRST="));
            }
            finally
            {
                File.Delete(ini);
            }
        }
    }
}
