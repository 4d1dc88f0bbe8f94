using System.Linq;
using Galdetor.Communication.Gateway;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// The boilers behind the vendors' interfaces, each through the stand-in of its library that
	/// the build puts next to the exe: the Siemens OCI700 interface (stubs/oci700), the network
	/// gateway (stubs/gateway) and the CAN adapter (stubs/can-adapter). Through ApplicationControl
	/// and the real request service, as the window drives them; the expected values are those the
	/// stand-ins hold.
	/// </summary>
	[Collection("Program")]
	public class VendorInterfaceTests
	{
		private readonly ApplicationExpert expert = TestProgram.Start();

		private ModelCache ModelCache
		{
			get { return TestProgram.ModelCache; }
		}

		private DataModel Read(ModelIdentifier modelIdentifier)
		{
			Assert.True(expert.ApplicationControl.GetBoilerDataAsync(modelIdentifier, false, UserAction.SYNCHRON_SILENT));
			return ModelCache.GetDataModel(modelIdentifier, expert.ApplicationModel.CurrentDevice);
		}

		private DataCollectionItem Item(ModelIdentifier modelIdentifier, string label)
		{
			IDataCollectionModel model = ModelCache.GetDataCollectionModel(modelIdentifier, expert.ApplicationModel.CurrentDevice);
			Assert.NotNull(model);
			return Enumerable.Range(0, model.ItemCount).Select(index => model.GetDataCollectionItem(index))
				.First(item => item.ConfigurationItem.Identifier == label);
		}

		/// <summary>
		/// The value texts of one item in every row of an error or failure model.
		/// </summary>
		private string[] Column(ModelIdentifier modelIdentifier, string label)
		{
			DataCollectionItem item = Item(modelIdentifier, label);
			return item.DataModel.TableRows.Keys.Select(rowId => item.GetValueText(rowId)).ToArray();
		}

		/// <summary>
		/// Changes a parameter as the parameters view does, writes it and reads the parameters back;
		/// the parameter then shows the value, or the text given as shown.
		/// </summary>
		private void WriteParameter(string label, string value, string shown = null)
		{
			DataCollectionItem item = Item(ModelIdentifier.PARAMETER, label);
			item.SetValueText(item.RowId, value);
			Assert.True(expert.ApplicationControl.SetBoilerData(ModelIdentifier.PARAMETER));
			Assert.True(TestProgram.WaitFor(() => ModelCache.GetDataModel(ModelIdentifier.PARAMETER, expert.ApplicationModel.CurrentDevice) != null
				&& ModelCache.GetDataModel(ModelIdentifier.PARAMETER, expert.ApplicationModel.CurrentDevice) != item.DataModel));
			Read(ModelIdentifier.PARAMETER);
			Assert.Equal(shown ?? value, Item(ModelIdentifier.PARAMETER, label).GetValueText(item.RowId));
		}

		[Fact]
		public void TheSiemensBoilerIsReadAndWrittenThroughTheOci700Interface()
		{
			TestProgram.Run(() =>
			{
				IBoilerIdentifier boilerIdentifier = TestProgram.Connect("OCI700/LPB");
				Assert.Equal("Stand-in boiler (Siemens BSB)", boilerIdentifier.BoilerName);
				Assert.Equal(4, boilerIdentifier.BoilerType.ProtocolNumber);

				Assert.Equal(new byte[] { 20, 1, 0x00, 0x96 }, Read(ModelIdentifier.IDENTIFICATION).GetData(0).Take(4));
				Assert.Equal("1.50", Item(ModelIdentifier.IDENTIFICATION, "SOFTWARE").GetValueText(0));
				Read(ModelIdentifier.PARAMETER);
				Assert.Equal("75", Item(ModelIdentifier.PARAMETER, "P_FLOW_MAX").GetValueText(0));
				Assert.Equal("55", Item(ModelIdentifier.PARAMETER, "P_DHW_SETPOINT").GetValueText(0));
				Assert.Equal("180", Item(ModelIdentifier.PARAMETER, "P_PUMP_POSTRUN").GetValueText(0));
				Read(ModelIdentifier.COUNTER);
				Assert.Equal("2480", Item(ModelIdentifier.COUNTER, "C_BURNER_HOURS").GetValueText(0));

				// the error history holds blocking errors 10 and 151 and locking error 133
				Read(ModelIdentifier.ERROR);
				Assert.Equal(new[] { "10", "151" }, Column(ModelIdentifier.ERROR, "E_CODE"));
				Assert.Equal(new[] { "2295", "1984" }, Column(ModelIdentifier.ERROR, "E_HOURS"));
				Read(ModelIdentifier.FAILURE);
				Assert.Equal(new[] { "133" }, Column(ModelIdentifier.FAILURE, "F_CODE"));
				Assert.Equal(new[] { "2310" }, Column(ModelIdentifier.FAILURE, "F_HOURS"));

				string written = Item(ModelIdentifier.PARAMETER, "P_DHW_SETPOINT").GetValueText(0) == "58" ? "57" : "58";
				WriteParameter("P_DHW_SETPOINT", written);
				Assert.Equal("75", Item(ModelIdentifier.PARAMETER, "P_FLOW_MAX").GetValueText(0));
				WriteParameter("P_DHW_SETPOINT", "55");
				// a two-byte parameter typed with a fraction is written as the nearest whole value
				WriteParameter("P_PUMP_POSTRUN", "180.6", "181");
				WriteParameter("P_PUMP_POSTRUN", "180");
			});
		}

		[Fact]
		public void TheGatewayBoilerIsReadAndWrittenAndTheGatewayReportsItsState()
		{
			TestProgram.Run(() =>
			{
				IBoilerIdentifier boilerIdentifier = TestProgram.Connect("GTW-06 : 127.0.0.1");
				Assert.Equal("Stand-in boiler (gateway)", boilerIdentifier.BoilerName);
				Assert.Equal(3, boilerIdentifier.BoilerType.ProtocolNumber);

				// what the gateway reported while it was found
				StatusReportModel statusReports = ModelCache.GetModel(ModelIdentifier.STATUSREPORT) as StatusReportModel;
				Assert.NotNull(statusReports);
				Assert.Contains(statusReports.StatusReports, report => report.StatusState == 1 && report.StatusMessage == "Connecting to gtw06 at 127.0.0.1");
				Assert.Contains(statusReports.StatusReports, report => report.StatusState == 2 && report.StatusMessage == "Connected to gtw06 at 127.0.0.1");
				MessageModel message = ModelCache.GetModel(ModelIdentifier.MESSAGE) as MessageModel;
				Assert.NotNull(message);
				Assert.StartsWith("Found 1 device on the boiler bus: GTW stand-in boiler at address 0", message.Message);

				Assert.Equal(new byte[] { 2, 7, 66, 2 }, Read(ModelIdentifier.IDENTIFICATION).GetData(0).Take(4));
				Assert.Equal("123456789", Item(ModelIdentifier.IDENTIFICATION, "SERIAL_NUMBER").GetValueText(0));
				// a bus whose discover answer lists a slave before the master (PSU protocol: the
				// master's dF and dU in bytes 16 and 17)
				IBoilerIdentifier bus = new GatewayDataFactory(null).CreateBoilerIdentifier(expert.BoilerIdentifierBuilder, "{\"data\":{\"common\":{\"protocol.nr\":2},\"devices\":{"
					+ "\"1\":{\"boilercode\":7,\"parameter.nr\":2,\"serial.number\":2,\"name\":\"slave\",\"dF\":1,\"dU\":1},"
					+ "\"0\":{\"boilercode\":7,\"parameter.nr\":2,\"serial.number\":1,\"name\":\"master\",\"dF\":5,\"dU\":6,\"manufacturer.nr\":11}}}}", 0);
				Assert.NotNull(bus);
				Assert.Equal(new byte[] { 5, 6 }, bus.IdentificationDataModel.GetData(0L).Skip(16));
				Read(ModelIdentifier.PARAMETER);
				Assert.Equal("80", Item(ModelIdentifier.PARAMETER, "P_FLOW_MAX").GetValueText(0));
				Assert.Equal("60", Item(ModelIdentifier.PARAMETER, "P_DHW_SETPOINT").GetValueText(0));
				Assert.Equal("300", Item(ModelIdentifier.PARAMETER, "P_ANTI_CYCLE").GetValueText(0));
				Read(ModelIdentifier.SAMPLE);
				Assert.Equal("-4", Item(ModelIdentifier.SAMPLE, "T_OUTSIDE").GetValueText(Item(ModelIdentifier.SAMPLE, "T_OUTSIDE").RowId));

				Read(ModelIdentifier.ERROR);
				Assert.Equal(new[] { "27", "29" }, Column(ModelIdentifier.ERROR, "E_CODE"));
				Assert.Equal(new[] { "3120", "3357" }, Column(ModelIdentifier.ERROR, "E_HOURS"));
				Read(ModelIdentifier.FAILURE);
				Assert.Equal(new[] { "3" }, Column(ModelIdentifier.FAILURE, "F_CODE"));
				Assert.Equal(new[] { "88" }, Column(ModelIdentifier.FAILURE, "F_FLOW"));

				string written = Item(ModelIdentifier.PARAMETER, "P_DHW_SETPOINT").GetValueText(0) == "62" ? "61" : "62";
				WriteParameter("P_DHW_SETPOINT", written);
				Assert.Equal("80", Item(ModelIdentifier.PARAMETER, "P_FLOW_MAX").GetValueText(0));
				WriteParameter("P_DHW_SETPOINT", "60");
			});
		}

		[Fact]
		public void TheCanBoilerIsReadAndWrittenThroughTheCanAdapter()
		{
			TestProgram.Run(() =>
			{
				IBoilerIdentifier boilerIdentifier = TestProgram.Connect("RENDALIX CAN");
				Assert.Equal("Stand-in boiler (CANopen)", boilerIdentifier.BoilerName);
				Assert.Equal(6, boilerIdentifier.BoilerType.ProtocolNumber);
				Assert.Equal(1, expert.ApplicationModel.CurrentDevice.Address);

				DataModel identification = Read(ModelIdentifier.IDENTIFICATION);
				Assert.Equal(new byte[] { 48, 0, 1, 0 }, identification.GetData(0).Take(4));
				// as the identification view shows it: a tab for each device the builder gives, with
				// the items of the device's group in the row of its address
				DeviceIdentifier device = expert.BoilerIdentifierBuilder.CreateBoilerIdentifier(identification, 6).ConnectedDevices.Single();
				Assert.Equal(1, device.Address);
				DataCollectionItem serialNumber = ModelCache.GetDataCollectionModel(ModelIdentifier.IDENTIFICATION, expert.ApplicationModel.CurrentDevice)
					.GetDataCollectionItems(device.GetGroupNbr()).Single(item => item.ConfigurationItem.Identifier == "SERIAL_NUMBER");
				Assert.Equal("12345678", serialNumber.GetValueText(device.Address));
				Assert.Equal("2.03", Item(ModelIdentifier.IDENTIFICATION, "SOFTWARE").GetValueText(1));
				Read(ModelIdentifier.PARAMETER);
				Assert.Equal("80", Item(ModelIdentifier.PARAMETER, "P_FLOW_MAX").GetValueText(0));
				Assert.Equal("60", Item(ModelIdentifier.PARAMETER, "P_DHW_SETPOINT").GetValueText(0));
				Assert.Equal("120", Item(ModelIdentifier.PARAMETER, "P_PUMP_POSTRUN").GetValueText(0));
				Read(ModelIdentifier.SAMPLE);
				Assert.Equal((-3.5).ToString("0.0"), Item(ModelIdentifier.SAMPLE, "T_OUTSIDE").GetValueText(Item(ModelIdentifier.SAMPLE, "T_OUTSIDE").RowId));

				// the error log holds locking failure 12 and blocking errors 35 and 81
				Read(ModelIdentifier.FAILURE);
				Assert.Equal(new[] { "12" }, Column(ModelIdentifier.FAILURE, "F_CODE"));
				Assert.Equal(new[] { "4980" }, Column(ModelIdentifier.FAILURE, "F_HOURS"));
				Read(ModelIdentifier.ERROR);
				Assert.Equal(new[] { "35", "81" }, Column(ModelIdentifier.ERROR, "E_CODE"));
				Assert.Equal(new[] { "5010", "5100" }, Column(ModelIdentifier.ERROR, "E_HOURS"));

				string written = Item(ModelIdentifier.PARAMETER, "P_DHW_SETPOINT").GetValueText(0) == "62" ? "61" : "62";
				WriteParameter("P_DHW_SETPOINT", written);
				Assert.Equal("80", Item(ModelIdentifier.PARAMETER, "P_FLOW_MAX").GetValueText(0));
				WriteParameter("P_DHW_SETPOINT", "60");
			});
		}
	}
}
