using System.Linq;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// The boiler jobs against the stand-in boiler (stubs/boiler, MCBA on /dev/ttyS90, started by
	/// tests/run), through ApplicationControl and the real request service, as the window drives them.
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

		private byte[] Read(ModelIdentifier modelIdentifier)
		{
			Assert.True(expert.ApplicationControl.GetBoilerDataAsync(modelIdentifier, false, UserAction.SYNCHRON_SILENT));
			DataModel dataModel = ModelCache.GetDataModel(modelIdentifier, DeviceIdentifier.PSU);
			return null == dataModel || 0 == dataModel.Count ? null : dataModel.GetData(dataModel.GetRowId(0));
		}

		[Fact]
		public void DiscoveryFindsTheStandInBoilerByItsConfiguredName()
		{
			IBoilerIdentifier boilerIdentifier = TestProgram.Run(() => TestProgram.Connect(PORT));
			Assert.Equal("Stand-in boiler (MCBA)", boilerIdentifier.BoilerName);
			Assert.Equal(3, boilerIdentifier.BoilerType.ProtocolNumber);
		}

		[Fact]
		public void ReadsGiveTheStandInImageDecodedThroughTheConfiguration()
		{
			TestProgram.Run(() =>
			{
				TestProgram.Connect(PORT);
				Assert.Equal(new byte[] { 0, 3, 10, 2, 0 }, Read(ModelIdentifier.IDENTIFICATION).Take(5));
				Assert.Equal(new byte[] { 10, 20, 30, 40 }, Read(ModelIdentifier.PARAMETER).Take(4));
				IDataCollectionModel parameters = ModelCache.GetDataCollectionModel(ModelIdentifier.PARAMETER, null);
				DataCollectionItem flowMaximum = parameters.GetDataCollectionItems(1).First(item => item.ConfigurationItem.Name == "Maximum flow temperature");
				Assert.Equal("10", flowMaximum.GetValueText(flowMaximum.RowId));

				Read(ModelIdentifier.FAILURE);
				DataModel failures = ModelCache.GetDataModel(ModelIdentifier.FAILURE, DeviceIdentifier.PSU);
				Assert.Equal(3, failures.Count);
				Assert.Equal(11, failures.GetData(0)[0]);

				EepromModelIdentifier eeprom = (EepromModelIdentifier)ModelIdentifier.EPROM;
				eeprom.StartIndex = 0x80;
				eeprom.Length = 16;
				eeprom.Device = DeviceIdentifier.PSU;
				Assert.Equal(new byte[] { 0xE0, 0xE1, 0xE2, 0xE3 }, Read(ModelIdentifier.EPROM).Take(4));
			});
		}

		[Fact]
		public void AChangedParameterIsWrittenAndReadsBack()
		{
			TestProgram.Run(() =>
			{
				TestProgram.Connect(PORT);
				Read(ModelIdentifier.PARAMETER);
				IDataCollectionModel parameters = ModelCache.GetDataCollectionModel(ModelIdentifier.PARAMETER, null);
				DataCollectionItem power = parameters.GetDataCollectionItems(1).First(item => item.ConfigurationItem.Name == "Maximum central heating power");
				string written = power.GetValueText(power.RowId) == "21" ? "22" : "21";
				power.SetValueText(power.RowId, written);
				Assert.True(expert.ApplicationControl.SetBoilerData(ModelIdentifier.PARAMETER));
				Assert.True(TestProgram.WaitFor(() => ModelCache.GetDataModel(ModelIdentifier.PARAMETER, DeviceIdentifier.PSU) != null
					&& ModelCache.GetDataModel(ModelIdentifier.PARAMETER, DeviceIdentifier.PSU) != power.DataModel));

				Assert.Equal(byte.Parse(written), Read(ModelIdentifier.PARAMETER)[1]);
			});
			StandInBoiler.Restart();
		}

		[Fact]
		public void ResettingTheFailureHistoryEmptiesIt()
		{
			TestProgram.Run(() =>
			{
				TestProgram.Connect(PORT);
				Read(ModelIdentifier.FAILURE);
				Assert.True(expert.ApplicationControl.SetBoilerData(ModelIdentifier.FAILURE));
				// the requests are handled in turn, so this read comes after the reset
				Assert.Equal(0, Read(ModelIdentifier.IDENTIFICATION)[1]);
				Read(ModelIdentifier.FAILURE);
				DataModel failures = ModelCache.GetDataModel(ModelIdentifier.FAILURE, DeviceIdentifier.PSU);
				Assert.True(null == failures || 0 == failures.Count);
			});
			StandInBoiler.Restart();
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

		[Fact]
		public void APortWithNothingOnItGivesNoBoiler()
		{
			Assert.Null(TestProgram.Run(() => expert.ApplicationControl.DetermineBoilerIdentifierSynchrone("/dev/ttyS89")));
		}
	}
}
