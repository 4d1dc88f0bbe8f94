/*
 * Checks that the shipped language and boiler configuration files load and that the data files the
 * program writes read back the same. It also checks that a configuration copy with changed text is
 * refused, that an EEPROM file keeps its bytes and start address, and that a parameter export is
 * an XML workbook holding item names and values. Before any data that needs the boiler's
 * configuration is added, the identification is loaded into the shared TestProgram.ModelCache.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Xunit;
using FileInfo = Galdetor.Data.FileInfo;

namespace Galdetor.Tests
{
	/// <summary>
	/// The shipped data files and the data files the program writes and reads, through
	/// ApplicationControl and FileManager as the program joins them.
	/// </summary>
	[Collection("Program")]
	public class DataFileTests
	{
		/// <summary>
		/// xUnit runs no two tests of the Program collection at once, which matters because every
		/// test here changes the one shared model cache.
		/// </summary>
		private readonly ApplicationExpert expert = TestProgram.Start();
		/// <summary>
		/// The GUID in N format has no dashes, so each test instance gets a folder of its own under
		/// the user directory.
		/// </summary>
		private readonly string folder = Path.Combine(TestProgram.UserDirectory, "files-" + Guid.NewGuid().ToString("N"));

		public DataFileTests()
		{
			// xUnit builds a new instance for every test, so each test starts with an empty
			// folder.
			Directory.CreateDirectory(folder);
		}

		/// <summary>
		/// The stand-in boiler's identification, as discovery gives it, with the configuration loaded.
		/// </summary>
		internal static IBoilerIdentifier IdentifyStandInBoiler()
		{
			// Builds the PSU identification model, makes a boiler identifier from it and makes
			// that identifier the current one, so the configuration models for that boiler can be
			// looked up.
			ApplicationExpert expert = TestProgram.Start();
			DataModel identification = new DataModel(ModelIdentifier.IDENTIFICATION, DeviceIdentifier.PSU);
			identification.AddData(0, new byte[] { 0, 3, 10, 2, 0 });
			IBoilerIdentifier boilerIdentifier = expert.BoilerIdentifierBuilder.CreateBoilerIdentifier(identification, 3, 11, 10, 2);
			// Clearing first drops models left by earlier tests; the identification is put back
			// only after the change, so the clear does not remove it.
			TestProgram.ModelCache.ClearCache();
			Assert.True(expert.ApplicationControl.ChangeBoilerIdentifier(boilerIdentifier));
			TestProgram.ModelCache.ChangeModel(identification);
			return boilerIdentifier;
		}

		/// <summary>
		/// One PSU parameter row with row id 0 and sixteen bytes; the tests expect "Maximum flow
		/// temperature" to read "10" from it.
		/// </summary>
		private DataModel Parameters()
		{
			DataModel parameters = new DataModel(ModelIdentifier.PARAMETER, DeviceIdentifier.PSU);
			parameters.AddData(0, new byte[] { 10, 20, 30, 40, 50, 60, 70, 80, 8, 1, 10, 11, 12, 13, 14, 15 });
			return parameters;
		}

		[Fact]
		public void ShippedLanguageAndBoilerConfigurationLoad()
		{
			Assert.Equal("Parameters", expert.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_PARAMETERS));

			IBoilerIdentifier boilerIdentifier = IdentifyStandInBoiler();
			Assert.Equal("Stand-in boiler (MCBA)", boilerIdentifier.BoilerName);
			// The configuration model can be looked up here only because IdentifyStandInBoiler
			// made the boiler current.
			ConfigurationModel parameters = TestProgram.ModelCache.GetConfigurationModel(ModelIdentifier.PARAMETER, DeviceIdentifier.PSU);
			Assert.Contains(parameters.ConfigurationItems, item => item.Name == "Maximum flow temperature");

			TestProgram.ModelCache.ChangeModel(Parameters());
			IDataCollectionModel collection = TestProgram.ModelCache.GetDataCollectionModel(ModelIdentifier.PARAMETER, null);
			DataCollectionItem flowMaximum = collection.GetDataCollectionItems(1).First(item => item.ConfigurationItem.Name == "Maximum flow temperature");
			// GetValueText(0) reads row id 0, the only row Parameters() adds.
			Assert.Equal("10", flowMaximum.GetValueText(0));
		}

		[Fact]
		public void ConfigurationWithAWrongChecksumIsRefused()
		{
			// Both names resolve into the configuration folder, so the same loader finds the copy.
			string shipped = FileType.GetFilePath(DataType.Configuration, "StandInBoiler_P2.xml");
			string changed = FileType.GetFilePath(DataType.Configuration, "Changed_P2.xml");
			// The copy differs from the shipped file only in this text, so the shipped file
			// loading while the copy throws shows that the loader checks the content.
			File.WriteAllText(changed, File.ReadAllText(shipped).Replace("Stand-in boiler", "Changed boiler"));
			try
			{
				Assert.NotNull(((FileManager)expert.FileManager).LoadBoilerConfigurationFile("StandInBoiler_P2.xml"));
				Assert.ThrowsAny<Exception>(() => ((FileManager)expert.FileManager).LoadBoilerConfigurationFile("Changed_P2.xml"));
			}
			finally
			{
				// Removes the copy even when an assertion fails, so the configuration folder holds
				// only shipped files for later tests.
				File.Delete(changed);
			}
		}

		[Fact]
		public void EepromFileRoundTrips()
		{
			IdentifyStandInBoiler();
			DataModel eeprom = new DataModel(ModelIdentifier.EPROM, DeviceIdentifier.PSU);
			eeprom.AddData(0x80, new byte[] { 0xE0, 0xE1, 0xE2, 0xE3 });
			TestProgram.ModelCache.ChangeModel(eeprom);
			string eepromFile = Path.Combine(folder, "memory.eep");
			expert.ApplicationControl.SaveFileData(ModelIdentifier.EPROM, eepromFile);

			// ModelIdentifier.EPROM is one shared object; reading the file is expected to set its
			// StartIndex and Length from the file (0x80 and 4 here), with the device set to PSU
			// before the read.
			EepromModelIdentifier identifier = (EepromModelIdentifier)ModelIdentifier.EPROM;
			identifier.Device = DeviceIdentifier.PSU;
			DataFile read = expert.ApplicationControl.ReadDataFile(ModelIdentifier.EPROM, new FileInfo(eepromFile));
			Assert.Equal(0x80, identifier.StartIndex);
			Assert.Equal(4, identifier.Length);
			// The row is keyed by its start address, 0x80, not by 0.
			Assert.Equal(new byte[] { 0xE0, 0xE1, 0xE2, 0xE3 }, read.DataModels.Single().GetData(0x80L));
		}

		[Fact]
		public void ParameterSpreadsheetExportHoldsNamesAndValues()
		{
			IdentifyStandInBoiler();
			TestProgram.ModelCache.ChangeModel(Parameters());
			// The .xls file is XML, so it is loaded with XDocument rather than a spreadsheet
			// library.
			string spreadsheet = Path.Combine(folder, "parameters.xls");
			expert.ApplicationControl.ExportDataFile(TestProgram.ModelCache.GetDataCollectionModel(ModelIdentifier.PARAMETER, null), expert.LanguageDictionary, spreadsheet);

			XDocument document = XDocument.Load(spreadsheet);
			XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
			Assert.Equal(ss + "Workbook", document.Root.Name);
			string[] cells = document.Descendants(ss + "Data").Select(data => data.Value).ToArray();
			// IndexOf gives -1 when the name is missing; the value is then looked for in the next
			// three cells, so the test does not depend on the exact column layout.
			int name = Array.IndexOf(cells, "Maximum flow temperature");
			Assert.True(name >= 0);
			Assert.Contains("10", cells.Skip(name + 1).Take(3));
		}
	}
}
