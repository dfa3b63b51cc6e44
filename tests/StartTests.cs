using System.IO;
using Xunit;

namespace Tests
{
	public class StartTests : GameTest
	{
		[Fact]
		public void StartReadsTheVersionAndTheBundledLevels()
		{
			Start();
			Assert.Equal(2, Globals.MAJOR_VERSION);
			Assert.Contains("Generating level definitions from local file", Log);
			Assert.True(File.Exists(Path.Combine(DataPath, "leveldefinitions.dat")));
		}
	}
}
