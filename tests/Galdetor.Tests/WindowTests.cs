using System.Linq;
using System.Windows.Forms;
using Galdetor.Data;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// The main window and its views, driven as a user drives them, against the stand-in boiler.
	/// </summary>
	[Collection("Program")]
	public class WindowTests
	{
		[Fact]
		public void FindTheBoilerFromTheMenu()
		{
			TestProgram.Run(() =>
			{
				TestProgram.ApplicationModelPort("/dev/ttyS90");
				int before = TestProgram.Dialogs.Count;
				TestProgram.Click(TestProgram.Window, "Find boiler");
				Assert.True(TestProgram.WaitFor(() => TestProgram.Dialogs.Skip(before).Any(text => text.Contains("Stand-in boiler (MCBA)"))), string.Join(" / ", TestProgram.Dialogs));
			});
		}
	}
}
