using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// Sampling the stand-in boiler (stubs/boiler, MCBA on /dev/ttyS90, started by tests/run),
	/// through ApplicationControl and the real request service, as the window drives it.
	/// </summary>
	[Collection("Program")]
	public class CommunicationTests
	{
		private const string PORT = "/dev/ttyS90";

		private readonly ApplicationExpert expert = TestProgram.Start();

		private ModelCache ModelCache
		{
			get { return TestProgram.ModelCache; }
		}

		[Fact]
		public void SamplingDeliversSuccessiveSampleModels()
		{
			TestProgram.Run(() =>
			{
				TestProgram.Connect(PORT);
				// as the window starts it, without a log file
				expert.ApplicationControl.StartSampling(new Galdetor.Data.FileInfo(FileType.SampleFileType));
				try
				{
					Assert.True(TestProgram.WaitFor(() =>
					{
						DataModel samples = ModelCache.GetDataModel(ModelIdentifier.SAMPLE, DeviceIdentifier.PSU);
						return null != samples && samples.Count >= 2;
					}));
				}
				finally
				{
					expert.ApplicationControl.StopSampling();
				}
				DataModel sampleModel = ModelCache.GetDataModel(ModelIdentifier.SAMPLE, DeviceIdentifier.PSU);
				Assert.Equal(45, sampleModel.GetData(1)[0]);
			});
		}
	}
}
