using System;
using Ixmebex.Helpers;
using Xunit;

namespace Ixmebex.Tests
{
    public class AsciiConvertersTests
    {
        [Fact]
        public void CharAbove255_IsLogged_AndTheBytesBeforeItComeBack()
        {
            string sLogged = "System.OverflowException";
            int nBefore = LoggedEntries.Containing(sLogged).Count;

            Assert.Equal("A\r", "A[CR]\u0100B".ConvertAsciiMnemonicsToByteArray());
            Assert.Equal(nBefore + 1, LoggedEntries.Containing(sLogged).Count);
        }
    }
}
