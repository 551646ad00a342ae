/*
 * Checks that each rejected argument list gives exactly one "Invalid Parameter" box. The lists
 * are: none, too few, an ISO date, and a time that has both 24-hour form and PM.
 */
using Xunit;

namespace LockService.Tests
{
    public class ProgramTests : Desk
    {
        [Theory]
        [InlineData]
        [InlineData("1", "SYS", "HOTEL")]
        [InlineData("1", "SYS", "HOTEL", "0", "101", "2024-03-15 10:30", "1", "0", "0")]
        [InlineData("1", "SYS", "HOTEL", "0", "101", "15-03-2024 14:30 PM", "1", "0", "0")]
        public void BadInputShowsInvalidParameter(params string[] args)
        {
            Assert.Equal(new[] { "Invalid Parameter" }, Run(args));
        }
    }
}
