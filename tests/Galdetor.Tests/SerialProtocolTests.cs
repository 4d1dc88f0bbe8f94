using System;
using System.Linq;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// The other serial protocols against the stand-in boiler (stubs/boiler) speaking Avanta,
	/// Zalsarel or Ralvinia, through ApplicationControl and the real request service, as the window
	/// drives them. Each test starts the stand-in with its protocol and image, and starts it again as
	/// MCBA at the end, for the other tests.
	/// </summary>
	[Collection("Program")]
	public class SerialProtocolTests
	{
		private const string PORT = "/dev/ttyS90";

		private readonly ApplicationExpert expert = TestProgram.Start();

		private ModelCache ModelCache
		{
			get { return TestProgram.ModelCache; }
		}

		/// <summary>
		/// Reads a model as the window does when it shows its view (the answer is taken by the
		/// program's request timer, which also reduces dF/dU to its two values), and gives the
		/// model's first row.
		/// </summary>
		private byte[] Read(ModelIdentifier modelIdentifier)
		{
			Assert.True(expert.ApplicationControl.GetBoilerDataAsync(modelIdentifier, false, UserAction.SHOW_DATA));
			Assert.True(TestProgram.WaitFor(() => null != ModelCache.GetDataModel(modelIdentifier, DeviceIdentifier.PSU)));
			DataModel dataModel = ModelCache.GetDataModel(modelIdentifier, DeviceIdentifier.PSU);
			return 0 == dataModel.Count ? null : dataModel.GetData(dataModel.GetRowId(0));
		}

		private DataModel Rows(ModelIdentifier modelIdentifier)
		{
			Read(modelIdentifier);
			return ModelCache.GetDataModel(modelIdentifier, DeviceIdentifier.PSU);
		}

		/// <summary>
		/// The item of the model's configuration with this label, joined with the model read last.
		/// </summary>
		private DataCollectionItem Item(ModelIdentifier modelIdentifier, string label)
		{
			IDataCollectionModel model = ModelCache.GetDataCollectionModel(modelIdentifier, null);
			Assert.NotNull(model);
			return Enumerable.Range(0, model.ItemCount).Select(i => model.GetDataCollectionItem(i)).First(item => item.ConfigurationItem.Identifier == label);
		}

		private string Value(ModelIdentifier modelIdentifier, string label)
		{
			DataCollectionItem item = Item(modelIdentifier, label);
			return item.GetValueText(item.RowId);
		}

		/// <summary>
		/// Writes the changed model as the window's send button does, waits until the program has
		/// read it back, and gives the model read again.
		/// </summary>
		private DataModel Send(ModelIdentifier modelIdentifier, DataModel changed)
		{
			Assert.True(expert.ApplicationControl.SetBoilerData(modelIdentifier));
			Assert.True(TestProgram.WaitFor(() => ModelCache.GetDataModel(modelIdentifier, DeviceIdentifier.PSU) != null
				&& ModelCache.GetDataModel(modelIdentifier, DeviceIdentifier.PSU) != changed, 30000));
			return Rows(modelIdentifier);
		}

		/// <summary>
		/// Changes one item of the model read last, sends it, and gives the value read back.
		/// </summary>
		private string Write(ModelIdentifier modelIdentifier, string label, string value)
		{
			DataCollectionItem item = Item(modelIdentifier, label);
			item.SetValueText(item.RowId, value);
			Send(modelIdentifier, item.DataModel);
			return Value(modelIdentifier, label);
		}

		/// <summary>
		/// Reads 32 EEPROM bytes from 8 bytes into a block, as the EEPROM view does with a typed
		/// start, and writes one changed byte back: the boiler gives whole blocks, so the rows are
		/// keyed by the block's address, and the byte goes to its own address.
		/// </summary>
		private void EepromFromInsideABlock(int blockAddress, byte[] firstBytes)
		{
			EepromModelIdentifier eeprom = (EepromModelIdentifier)ModelIdentifier.EPROM;
			int startIndex = eeprom.StartIndex, length = eeprom.Length;
			DeviceIdentifier device = eeprom.Device;
			eeprom.StartIndex = blockAddress + 8;
			eeprom.Length = 32;
			eeprom.Device = DeviceIdentifier.PSU;
			try
			{
				DataModel rows = Rows(ModelIdentifier.EPROM);
				Assert.Equal(blockAddress, rows.GetRowId(0));
				Assert.Equal(firstBytes, rows.GetData(0).Take(firstBytes.Length));
				rows.GetData(0)[8] = 99;
				byte[] written = Send(ModelIdentifier.EPROM, rows).GetData(0);
				Assert.Equal(firstBytes, written.Take(firstBytes.Length));
				Assert.Equal(99, written[8]);
			}
			finally
			{
				eeprom.StartIndex = startIndex;
				eeprom.Length = length;
				eeprom.Device = device;
			}
		}

		private static void WithStandIn(string protocol, Action steps)
		{
			StandInBoiler.Restart(protocol);
			try
			{
				TestProgram.Run(steps);
			}
			finally
			{
				StandInBoiler.Restart();
			}
		}

		[Fact]
		public void AvantaBoilerIsFoundReadAndWritten()
		{
			WithStandIn("avanta", () =>
			{
				IBoilerIdentifier boilerIdentifier = TestProgram.Connect(PORT);
				Assert.Equal("Stand-in boiler (Avanta)", boilerIdentifier.BoilerName);
				Assert.Equal(2, boilerIdentifier.BoilerType.ProtocolNumber);
				Assert.Equal(20u, boilerIdentifier.BoilerType.BoilerCode);
				Assert.Equal(1, boilerIdentifier.BoilerType.ParameterType);

				// block 0 and the two dF/dU bytes of block 16
				byte[] identification = Read(ModelIdentifier.IDENTIFICATION);
				Assert.Equal(18, identification.Length);
				Assert.Equal(new byte[] { 20, 12, 3, 0, 0, 1 }, identification.Take(6));
				Assert.Equal("7", Value(ModelIdentifier.IDENTIFICATION, "DF"));
				Assert.Equal("2", Value(ModelIdentifier.IDENTIFICATION, "DU"));

				Assert.Equal(new byte[] { 60, 70, 55, 3, 10, 30, 50, 50, 8, 9 }, Read(ModelIdentifier.PARAMETER).Take(10));
				Assert.Equal("60", Value(ModelIdentifier.PARAMETER, "P_FLOW_MAX"));
				Assert.Equal("1500", Value(ModelIdentifier.PARAMETER, "P_FAN_MIN"));

				DataModel failures = Rows(ModelIdentifier.FAILURE);
				Assert.Equal(3, failures.Count);
				Assert.Equal(new long[] { 1, 2, 3 }, failures.TableRows.Keys);
				Assert.Equal(new byte[] { 11, 12, 13, 14, 15 }, failures.GetData(0));
				Assert.Equal(new byte[] { 31, 32, 33, 34, 35 }, failures.GetData(2));

				byte[] samples = Read(ModelIdentifier.SAMPLE);
				Assert.Equal(56, samples.Length);
				Assert.Equal(new byte[] { 45, 60, 50, 40, 30, 20, 10, 5, 3 }, samples.Take(9));

				Assert.Equal("71", Write(ModelIdentifier.PARAMETER, "P_CH_POWER", "71"));
				byte[] parameters = Read(ModelIdentifier.PARAMETER);
				Assert.Equal(new byte[] { 60, 71, 55 }, parameters.Take(3));
				// the program closes the block with the XOR of the other 63 bytes
				Assert.Equal(parameters.Take(63).Aggregate((x, y) => (byte)(x ^ y)), parameters[63]);

				EepromFromInsideABlock(0x30, new byte[] { 60, 71, 55, 3 });
			});
		}

		[Fact]
		public void ZalsarelBoilerIsFoundReadAndWritten()
		{
			WithStandIn("zalsarel", () =>
			{
				IBoilerIdentifier boilerIdentifier = TestProgram.Connect(PORT);
				Assert.Equal("Stand-in boiler (Zalsarel)", boilerIdentifier.BoilerName);
				Assert.Equal(1, boilerIdentifier.BoilerType.ProtocolNumber);
				Assert.Equal(30u, boilerIdentifier.BoilerType.BoilerCode);
				Assert.Equal(3, boilerIdentifier.BoilerType.ParameterType);
				// the device table of the PSU identification
				Assert.Contains(DeviceIdentifier.PSU, boilerIdentifier.ConnectedDevices);
				Assert.Contains(DeviceIdentifier.PCU, boilerIdentifier.ConnectedDevices);
				Assert.Contains(DeviceIdentifier.SCU_C, boilerIdentifier.ConnectedDevices);

				// one identification row per device, by address
				DataModel identification = Rows(ModelIdentifier.IDENTIFICATION);
				Assert.Equal(new long[] { 0, 1, 2 }, identification.TableRows.Keys);
				Assert.Equal(new byte[] { 30, 5, 4, 1, 0, 0, 0, 3, 2, 3 }, identification.GetData(0).Take(10));
				Assert.Equal(31, identification.GetData(1)[0]);
				Assert.Equal(32, identification.GetData(2)[0]);

				Assert.Equal(new byte[] { 60, 70, 55, 3, 10, 30, 50, 50, 8, 9 }, Read(ModelIdentifier.PARAMETER).Take(10));
				Assert.Equal("55", Value(ModelIdentifier.PARAMETER, "P_DHW_SETPOINT"));

				DataModel failures = Rows(ModelIdentifier.FAILURE);
				Assert.Equal(3, failures.Count);
				Assert.Equal(Enumerable.Range(11, 16).Select(b => (byte)b), failures.GetData(0));
				Assert.Equal(31, failures.GetData(2)[0]);

				DataModel errors = Rows(ModelIdentifier.ERROR);
				Assert.Equal(2, errors.Count);
				Assert.Equal(Enumerable.Range(110, 16).Select(b => (byte)b), errors.GetData(0));
				Assert.Equal(120, errors.GetData(1)[0]);
				Assert.Equal("110", Value(ModelIdentifier.ERROR, "E_CODE"));

				Read(ModelIdentifier.COUNTER);
				Assert.Equal("1234", Value(ModelIdentifier.COUNTER, "C_BURNER_HOURS"));
				Assert.Equal("5678", Value(ModelIdentifier.COUNTER, "C_BURNER_STARTS"));
				Assert.Equal("789", Value(ModelIdentifier.COUNTER, "C_DHW_HOURS"));

				Read(ModelIdentifier.SERVICE_CODE);
				Assert.Equal("7", Value(ModelIdentifier.SERVICE_CODE, "SERVICE_CODE"));

				// dF and dU as the identification's DF and DU items give them
				Assert.Equal(new byte[] { 4, 1 }, Read(ModelIdentifier.DF_DU));
				Assert.Equal("1", Value(ModelIdentifier.DF_DU, "DU"));

				// the live values of the PSU are those of the PCU
				byte[] samples = Read(ModelIdentifier.SAMPLE);
				Assert.Equal(64, samples.Length);
				Assert.Equal(new byte[] { 45, 60, 50, 40, 30, 20, 10, 5, 3 }, samples.Take(9));

				Assert.Equal("71", Write(ModelIdentifier.PARAMETER, "P_CH_POWER", "71"));
				Assert.Equal(new byte[] { 60, 71, 55 }, Read(ModelIdentifier.PARAMETER).Take(3));

				// a counter is reset by writing 0; the others keep their values
				Assert.Equal("0", Write(ModelIdentifier.COUNTER, "C_BURNER_STARTS", "0"));
				Assert.Equal("1234", Value(ModelIdentifier.COUNTER, "C_BURNER_HOURS"));

				Assert.Equal("9", Write(ModelIdentifier.SERVICE_CODE, "SERVICE_CODE", "9"));

				Assert.Equal("2", Write(ModelIdentifier.DF_DU, "DU", "2"));
				Assert.Equal("4", Value(ModelIdentifier.DF_DU, "DF"));
				Assert.Equal(2, Read(ModelIdentifier.IDENTIFICATION)[3]);

				EepromFromInsideABlock(0x140, new byte[] { 60, 71, 55, 3 });
			});
		}

		[Fact]
		public void RalviniaBoilerIsFoundReadAndWritten()
		{
			WithStandIn("ralvinia", () =>
			{
				IBoilerIdentifier boilerIdentifier = TestProgram.Connect(PORT);
				Assert.Equal("Stand-in boiler (Ralvinia)", boilerIdentifier.BoilerName);
				Assert.Equal(5, boilerIdentifier.BoilerType.ProtocolNumber);
				Assert.Equal(400u, boilerIdentifier.BoilerType.BoilerCode);
				Assert.Equal(2, boilerIdentifier.BoilerType.ParameterType);

				Assert.Equal(new byte[] { 0x90, 0x01, 2, 0 }, Read(ModelIdentifier.IDENTIFICATION));
				Assert.Equal("400", Value(ModelIdentifier.IDENTIFICATION, "BOILER_CODE"));

				// one register of two bytes per parameter
				Assert.Equal(new byte[] { 60, 0, 70, 0, 55, 0, 3, 0 }, Read(ModelIdentifier.PARAMETER).Take(8));
				Assert.Equal("60", Value(ModelIdentifier.PARAMETER, "P_FLOW_MAX"));

				// three failure entries of nine EEPROM words each
				DataModel failures = Rows(ModelIdentifier.FAILURE);
				Assert.Equal(3, failures.Count);
				Assert.Equal(Enumerable.Range(11, 18).Select(b => (byte)b), failures.GetData(0));
				Assert.Equal(Enumerable.Range(31, 18).Select(b => (byte)b), failures.GetData(2));
				Assert.Equal("11", Value(ModelIdentifier.FAILURE, "F_CODE"));

				// the live values come in one data log frame
				byte[] samples = Read(ModelIdentifier.SAMPLE);
				Assert.Equal(44, samples.Length);
				Assert.Equal(new byte[] { 45, 60, 50, 40, 30, 20, 10, 5, 3 }, samples.Take(9));

				Assert.Equal("71", Write(ModelIdentifier.PARAMETER, "P_CH_POWER", "71"));
				Assert.Equal(new byte[] { 60, 0, 71, 0, 55, 0 }, Read(ModelIdentifier.PARAMETER).Take(6));
			});
		}
	}
}
