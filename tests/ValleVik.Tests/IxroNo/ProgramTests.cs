using IxroNo;
using Xunit;

namespace ValleVik.Tests.IxroNo
{
	public class ProgramTests
	{
		[Fact]
		public void UnknownOrMissingCommandGivesUsage()
		{
			Assert.Equal(1, Program.Main(new string[0]));
			Assert.Equal(1, Program.Main(new[] { "nosuch", "a.img" }));
		}
	}
}
