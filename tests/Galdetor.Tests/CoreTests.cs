/*
 * Tests the core's bookkeeping rules through the public calls a window would make: which model
 * changes reach a registered listener, how two SAMPLE changes of one device become a single cache
 * entry, how the property service hands a listener the last argument of a property, and how
 * command-line arguments map to startup commands. The two model-cache tests use the
 * TestProgram.ModelCache shared by the Program collection, whose tests xUnit does not run in
 * parallel. The property test builds its own PropertyService. The command-line test builds
 * StartupHelper objects directly.
 */
using System.Collections.Generic;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;
using Galdetor.Service;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// The core's rules: the model cache, the property service and the command line.
	/// </summary>
	[Collection("Program")]
	public class CoreTests
	{
		/// <summary>
		/// Keeps each model identifier it is told about, in arrival order, so a test can compare
		/// the whole sequence at once.
		/// </summary>
		private class ModelListener : IModelListener
		{
			public readonly List<ModelIdentifier> Changes = new List<ModelIdentifier>();

			public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
			{
				Changes.Add(modelIdentifier);
			}
		}

		/// <summary>
		/// Keeps only the arguments in arrival order; the property itself is not recorded.
		/// </summary>
		private class PropertyListener : IPropertyListener
		{
			public readonly List<object> Arguments = new List<object>();

			public void OnPropertyEvent(Property property, object propertyArguments)
			{
				Arguments.Add(propertyArguments);
			}
		}

		[Fact]
		public void ModelCacheTellsItsListenersUntilTheyUnregister()
		{
			ModelCache modelCache = TestProgram.ModelCache;
			ModelListener listener = new ModelListener();
			modelCache.RegisterModelListener(listener, ModelIdentifier.PARAMETER);

			DataModel parameters = new DataModel(ModelIdentifier.PARAMETER, DeviceIdentifier.PSU);
			modelCache.ChangeModel(parameters);
			// A COUNTER change reaches the cache too, but the listener is registered only for
			// PARAMETER, so Changes holds just [PARAMETER].
			modelCache.ChangeModel(new DataModel(ModelIdentifier.COUNTER, DeviceIdentifier.PSU));
			Assert.Equal(new[] { ModelIdentifier.PARAMETER }, listener.Changes);

			modelCache.UnregisterModelListener(listener, ModelIdentifier.PARAMETER);
			modelCache.ChangeModel(parameters);
			// After unregistering, the repeated PARAMETER change adds nothing, leaving the one
			// entry from before.
			Assert.Single(listener.Changes);
		}

		[Fact]
		public void ModelCacheMergesSamplesOfADeviceIntoOneSampleModel()
		{
			ModelCache modelCache = TestProgram.ModelCache;
			// Cleared first because the shared cache may still hold SAMPLE models left by other
			// tests.
			modelCache.ClearCache();
			foreach (long time in new long[] { 100, 200 })
			{
				DataModel sample = new DataModel(ModelIdentifier.SAMPLE, DeviceIdentifier.PSU);
				// Each sample has one row keyed by its time; 100 and 200 both fit in a byte.
				sample.AddData(time, new byte[] { (byte)time });
				modelCache.ChangeModel(sample);
			}

			// Two PSU samples went in, yet one SampleModel comes back holding rows 100 and 200 in
			// that order.
			DataModel merged = modelCache.GetDataModel(ModelIdentifier.SAMPLE, DeviceIdentifier.PSU);
			Assert.IsType<SampleModel>(merged);
			Assert.Equal(new long[] { 100, 200 }, merged.TableRows.Keys);
			Assert.Single(modelCache.GetDataModels(ModelIdentifier.SAMPLE));
		}

		[Fact]
		public void PropertyServiceTellsListenersReplaysTheLastArgumentAndUnregisters()
		{
			PropertyService propertyService = new PropertyService(new TimerService());
			PropertyListener early = new PropertyListener();
			PropertyListener late = new PropertyListener();
			propertyService.RegisterPropertyListener(early, Property.FILE_INFO);

			propertyService.NotifyPropertyListeners(Property.FILE_INFO, "first");
			propertyService.NotifyPropertyListeners(Property.BOILER_STATE, "other");
			// late was never registered; this call gives it FILE_INFO's last argument, "first",
			// and not "other", which belongs to BOILER_STATE.
			propertyService.NotifyPropertyListener(late, Property.FILE_INFO);
			propertyService.UnregisterPropertyListener(early, Property.FILE_INFO);
			// "second" reaches neither listener: early is unregistered and late was never
			// registered, so both lists stay ["first"].
			propertyService.NotifyPropertyListeners(Property.FILE_INFO, "second");

			Assert.Equal(new object[] { "first" }, early.Arguments);
			Assert.Equal(new object[] { "first" }, late.Arguments);
		}

		[Fact]
		public void StartupHelperReadsEachOptionOfItsHelpText()
		{
			// Short and long options mix freely, and each option takes the argument that follows
			// it as its value.
			StartupHelper options = new StartupHelper(new[] { "-p", "/dev/ttyS90", "--file", "log.xml", "-b", "log.bin" });
			Assert.Equal("/dev/ttyS90", options.GetCommandValue(StartupCommand.Port));
			Assert.Equal("log.xml", options.GetCommandValue(StartupCommand.LogToFile));
			Assert.Equal("log.bin", options.GetCommandValue(StartupCommand.LogToBin));
			Assert.False(options.HasCommand(StartupCommand.OpenFile));

			StartupHelper help = new StartupHelper(new[] { "-h" });
			// The value of -h is the help text, which must name --port.
			Assert.Contains("--port", (string)help.GetCommandValue(StartupCommand.Help));

			// A bare argument with no option is read as the file to open.
			StartupHelper open = new StartupHelper(new[] { "samples.xml" });
			Assert.Equal("samples.xml", open.GetCommandValue(StartupCommand.OpenFile));
			Assert.False(new StartupHelper(new string[0]).HasCommands());
		}
	}
}
