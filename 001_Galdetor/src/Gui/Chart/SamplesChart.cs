using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Service;
using TrendingChart;
using System.Windows.Input;

namespace Galdetor.Gui.Chart {
	/// <summary>
	/// Process sample data and display it in a Chart
	/// </summary>
	public class SamplesChart : IModelListener, IPropertyListener {

		/// <summary>
		/// Keeps one legend panel per sample type, plus the analysis-line handling for the same
		/// chart control.
		/// </summary>
		private ChartPresentationsControl samplePresentationsControl;
		private ChartAnalysisEventsControl chartAnalysisEventsControl;
		/// <summary>
		/// Null until StartSampling runs; Reset sets it back to null, and StartSampling compares
		/// against it to decide whether to rebuild the chart.
		/// </summary>
		private DataSource? lastDataSource = null;
		private Panel legendPanel;
		private IDataCollectionModel sampleCollectionModel;

		// legend controls
		private FlowLayoutPanel temperatureLegendPanel = new FlowLayoutPanel();
		private FlowLayoutPanel percentageLegendPanel = new FlowLayoutPanel();
		private FlowLayoutPanel booleanLegendPanel = new FlowLayoutPanel();

		/// <summary>
		/// Height in pixels of one legend row; each panel's height is this times the maximum
		/// visible items of its sample type.
		/// </summary>
		private const int verticalLegendaStep = 15;
		/// <summary>
		/// Vertical gap in pixels left between the percentage and boolean legend panels.
		/// </summary>
		private const int axisSeparationHeight = 9;

		/// <summary>
		/// DateTime.MinValue means no measure line is set; the same marker is used for
		/// calculationTime.
		/// </summary>
		private DateTime measureTime = DateTime.MinValue;
		private DateTime calculationTime = DateTime.MinValue;
		private DateTime lastTime = DateTime.MinValue;

		private TimeViewPort timeViewPort;

		private GuiControl guiControl;
		private IModelCache modelCache;

		private PropertyService propertyService;

		private DataSource? dataSource = null;

		/// <summary>
		/// Create a SampleChart.
		/// </summary>
		/// <param name="legendPanel">The Panel in which the legend is drawn</param>
		/// <param name="guiControl"></param>
		/// <param name="modelCache"></param>
		/// <param name="propertyService"></param>
		public SamplesChart(Panel legendPanel, GuiControl guiControl, IModelCache modelCache, PropertyService propertyService) {
			this.legendPanel = legendPanel;
			this.guiControl = guiControl;
			this.modelCache = modelCache;
			this.propertyService = propertyService;

			// The time viewport takes the time axis length from the application model at
			// construction; later changes arrive through SetRange.
			ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
			int timeAxisSeconds = applicationModel.TimeAxisSeconds;
			this.timeViewPort = new TimeViewPort(timeAxisSeconds);

			// set up the legend panels layout before initializing the chart view
			BuildLegendPanels();

			// setup the chart view before creating the sample presentations control
			InitializeChartView();

			// create the control for the managing of all available sample presentation in use
			Dictionary<SampleType, FlowLayoutPanel> legendPanelDictionary = new Dictionary<SampleType, FlowLayoutPanel>() {
				{ SampleType.TEMPERATURE, temperatureLegendPanel },
				{ SampleType.PERCENTAGE, percentageLegendPanel },
				{ SampleType.BOOLEAN, booleanLegendPanel }
			};
			// The legend panels must be built first, because this control places legend entries
			// into them.
			this.samplePresentationsControl = new ChartPresentationsControl((ModelCache)modelCache, legendPanel, legendPanelDictionary);

			// initialize also, the analysis events control to  handle the analysis line events (for BMS)
			GaldetorMainView mainView = GuiControl.TopLevelForm as GaldetorMainView;
			// The cast to GaldetorMainView fails with a NullReferenceException if the top-level form
			// is of any other type.
			this.chartAnalysisEventsControl = new ChartAnalysisEventsControl(modelCache, mainView.ChartControl);

			// register for property change events
			propertyService.RegisterPropertyListener(this, Property.SAMPLE_CALCULATION);
			propertyService.RegisterPropertyListener(this, Property.SAMPLING_SOURCE_EVENT);
			propertyService.RegisterPropertyListener(this, Property.KEYDOWN_EVENT);
		}


		/// <summary>
		/// Reset the Chart and unregister from Model.
		/// </summary>
		public void Reset() {

			lastDataSource = null;
			lastTime = DateTime.MinValue;

			((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.ResetChart();
			samplePresentationsControl.Clear();

			sampleCollectionModel = null;

			modelCache.UnregisterModelListener(this, ModelIdentifier.APPLICATION);
		}


		/// <summary>
		/// SAMPLE updates redraw the chart, SAMPLEVIEW updates reload the legend configuration, and
		/// APPLICATION updates change the chart capacity.
		/// </summary>
		public void OnModelChangeEvent(ModelIdentifier modelIdentifier) {

			// Application updates to ChartSimulation model...
			if (ModelIdentifier.SAMPLE == modelIdentifier) {

				// stop sampling if model's samples are removed...
				if (0 == modelCache.GetDataModels(ModelIdentifier.SAMPLE).Length || null == modelCache.BoilerIdentifier) {
					// Sampling stops when no sample models are left or no boiler is identified, so
					// UpdateChart never reads an empty collection.
					Reset();
					return;
				}

				UpdateChart();
			}
			// Configurator updates ...
			else if (ModelIdentifier.SAMPLEVIEW == modelIdentifier) {

				// A configuration reload is skipped while no presentations exist, for example
				// before sampling has started.
				if (samplePresentationsControl.AllSamplePresentations.Count > 0) {
					samplePresentationsControl.ReloadConfiguration();
					ApplyChartSettings();
				}
			}
			// Application configuration updates
			else if (ModelIdentifier.APPLICATION == modelIdentifier) {

				// File-sourced data keeps its loaded capacity. This line throws if lastDataSource
				// is still null when an APPLICATION event arrives.
				if (!lastDataSource.Equals(DataSource.FILE)) {
					ApplicationModel applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
					((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.SetMaxCapacity(applicationModel.SampleDataCapacity);
				}
			}
		}

		public void OnPropertyEvent(Property property, object propertyArguments) {

			switch (property) {
				case Property.KEYDOWN_EVENT:
					// Converts the WinForms key code to a WPF Key, because the chart is a WPF
					// control hosted in WinForms.
					Key key = System.Windows.Input.KeyInterop.KeyFromVirtualKey((Int32)((KeyEvent)propertyArguments).EventArgs.KeyCode);
					System.Windows.Input.KeyEventArgs eventArgs = new System.Windows.Input.KeyEventArgs(Keyboard.PrimaryDevice, System.Windows.PresentationSource.FromVisual(((GaldetorMainView)GuiControl.TopLevelForm).ChartControl), 0, key);
					((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.ChartUserControl_KeyDown(GuiControl.TopLevelForm, eventArgs);
					break;
				// handle the signals from the Chart UserControl for the measure and calculation lines
				case Property.SAMPLE_CALCULATION: {

					// A null argument is the signal to clear the lines; non-null arguments are the
					// calculation results this class sends itself and are ignored here.
					if (null == propertyArguments) {
						((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.RemoveMeasureLines();
						((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.RemoveCalculationLines();

						// Local variable reset
						measureTime = DateTime.MinValue;
						calculationTime = DateTime.MinValue;
					}
				}
				break;

				// Handle sampling source change event
				case Property.SAMPLING_SOURCE_EVENT: {
					// The argument must be a DataSource; the cast throws on null or on any other
					// type.
					dataSource = (DataSource)propertyArguments;

					samplePresentationsControl.SampleDataSource = dataSource;

					// OFFLINE stops sampling; every other source starts it, or rebuilds it.
					if (dataSource.Equals(DataSource.OFFLINE))
						StopSampling();
					else
						StartSampling(dataSource);
				}
				break;
			}
		}

		// initialize the chart for the cross hair
		private void InitializeChartView() {
			GaldetorMainView mainView = GuiControl.TopLevelForm as GaldetorMainView;
			// The chart sends a selection time and a line kind, and that drives the
			// measure/calculation state machine.
			mainView.ChartControl.SelectionChanged += new SelectionChangedHandler(SamplesChart_MouseClick);
			mainView.ChartControl.SelectionDeleted += new DeleteSelectionHandler(DeleteLines);
			mainView.ChartControl.VisibleRangeChanged += new VisibleRangeChangedHandler(SetRange);
		}

		/// <summary>
		/// Start Chart Sampling.
		/// </summary>
		/// <param name="dataSource">Source of the sample data.</param>
		private void StartSampling(DataSource? dataSource) {
			// stop sampling if not properly configured...
			if (null == modelCache.BoilerIdentifier || false == modelCache.BoilerIdentifier.HasConfiguration) {
				StopSampling();
				return;
			}

			// enable sampling immediately, for online sampling
			// modification of the legend uses the timestamp of the sample, 0 compensates the delay detected by the DataModel
			if (DataSource.ONLINE == dataSource) {
				((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.Sampling = true;
			}

			// The chart is rebuilt unless this is ONLINE following ONLINE; an ongoing online
			// session keeps its data and views.
			if (false == lastDataSource.HasValue || !lastDataSource.Equals(DataSource.ONLINE) || !dataSource.Equals(DataSource.ONLINE)) {

				// reset the samples data & views
				Reset();

				// get the sample data collection model
				sampleCollectionModel = modelCache.GetDataCollectionModel(ModelIdentifier.SAMPLE);

				// sets the Chart time range
				ApplyChartSettings();

				// allows to redraw the chart with all the sample data, needed when activating and deactivating several times
				// also, when the data was cached during the CACHING event and later on, the user opens the chart view
				if (DataSource.FILE.Equals(dataSource)) {
					// indicates that the processing of samples is starting
					guiControl.CursorManager.WaitForItem(DataType.SAMPLE);
					// For FILE sources the data is already complete, so the whole collection is
					// drawn at once, with a wait cursor shown meanwhile.
					UpdateChart();
					// indicates that the processing of samples is ending
					guiControl.CursorManager.WaitForItemFinished(DataType.SAMPLE);

					// InitialSamples were added during ApplyChartSettings, so now override value based on DataSource value
					((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.SetDataComplete();
				}

			}

			// register the chart behavior to process sample and application model updates
			lastDataSource = dataSource;

			// Registration happens on every start; whether repeated registrations are ignored
			// depends on modelCache.
			modelCache.RegisterModelListener(this, ModelIdentifier.SAMPLE);
			modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);
			modelCache.RegisterModelListener(this, ModelIdentifier.SAMPLEVIEW);
		}

		/// <summary>
		/// Stop Chart Sampling.
		/// </summary>
		private void StopSampling() {
			// unregister the chart behavior to process online sample updates
			modelCache.UnregisterModelListener(this, ModelIdentifier.SAMPLE);

			// clear series
			samplePresentationsControl.EndSeries();
			((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.Sampling = false;
		}

		/// <summary>
		/// Builds the layout of the legend panels.
		/// </summary>
		private void BuildLegendPanels() {
			// setup the dimensions of the flow panel, also necessary for auto scrolling behavior
			temperatureLegendPanel.Size = new Size(this.legendPanel.Width, verticalLegendaStep * SampleViewConfigurationItems.GetMaxVisibleItems(SampleType.TEMPERATURE));
			percentageLegendPanel.Size = new Size(this.legendPanel.Width, verticalLegendaStep * SampleViewConfigurationItems.GetMaxVisibleItems(SampleType.PERCENTAGE));
			booleanLegendPanel.Size = new Size(this.legendPanel.Width, verticalLegendaStep * SampleViewConfigurationItems.GetMaxVisibleItems(SampleType.BOOLEAN));

			// initialize vertical locations depending on the size of the controls
			this.temperatureLegendPanel.Top = 0;
			// The boolean panel sits at the bottom, and the percentage panel sits above it with an
			// axis gap. For example, with a height of 300, a boolean panel of 60 and a percentage
			// panel of 90: top = 300 - 60 - 99 = 141.
			this.booleanLegendPanel.Top = this.legendPanel.Height - this.booleanLegendPanel.Height;
			this.percentageLegendPanel.Top = (this.legendPanel.Height - this.booleanLegendPanel.Height) - (this.percentageLegendPanel.Height + axisSeparationHeight);

			// setup anchoring behavior so they will stick to their corresponding vertical location, which is defined above
			temperatureLegendPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			percentageLegendPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			booleanLegendPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.legendPanel.Controls.Add(temperatureLegendPanel);
			this.legendPanel.Controls.Add(percentageLegendPanel);
			this.legendPanel.Controls.Add(booleanLegendPanel);
		}

		/// <summary>
		/// Updates the legend and status bar with values of the last added time.
		/// </summary>
		private void UpdateLegendAndStatus(long referenceTime) {

			// Legend values always change, but the boiler state is only published when every
			// non-empty sample model has a row at exactly this time.
			samplePresentationsControl.ChangeLegendValues(referenceTime);

			foreach (DataModel dataModel in modelCache.GetDataModels(ModelIdentifier.SAMPLE)) {
				if (0 < dataModel.Count && !dataModel.TableRows.ContainsKey(referenceTime))
					return;
			}

			((ModelTimeIdentifier)ModelIdentifier.BOILER_STATE).Time = referenceTime;
			propertyService.NotifyPropertyListeners(Property.BOILER_STATE, modelCache.GetModel(ModelIdentifier.BOILER_STATE));
		}


		/// <summary>
		/// Update the chart with all the samples models have received. Needed to draw samples when data is FILE sourced.
		/// </summary>
		void UpdateChart() {


			if (null == sampleCollectionModel) {
				sampleCollectionModel = modelCache.GetDataCollectionModel(ModelIdentifier.SAMPLE);
			}
			if (null != sampleCollectionModel && 0 < sampleCollectionModel.RowCount) {
				// Takes the newest row id, stored as a FILETIME Int64. An empty collection (sample
				// models made before their first sample) has none and is skipped.
				Int64 lastTimeModel = (Int64)sampleCollectionModel.GetRowId(sampleCollectionModel.RowCount - 1);
				lastTime = DateTime.FromFileTime(lastTimeModel);
				OnLastTimeUpdate(lastTimeModel);
			}
		}

		/// <summary>
		/// Convert the DateTime to Int64, needed for the DataModel to find the nearest sample values
		/// </summary>
		/// <param name="lineTime"></param>
		/// <returns></returns>
		private Int64 ConvertDoubleToLongTime(DateTime lineTime) {


			// Snaps the line time to the nearest stored sample key, because line times rarely
			// match a sample exactly.
			return ((SampleCollectionModel)sampleCollectionModel).GetNearestKey(lineTime.ToFileTime());
		}

		/// <summary>
		/// Processes the last added time, updates the legend if the last time is applicable.
		/// </summary>
		/// <param name="lastTimeModel">Last added time.</param>
		void OnLastTimeUpdate(Int64 lastTimeModel) {

			// While a measure line is set, the legend stays at that line's time instead of
			// following new samples.
			if (DateTime.MinValue != measureTime) {
				UpdateLegendAndStatus(ConvertDoubleToLongTime(measureTime));
			}
			else {
				UpdateLegendAndStatus(lastTime.ToFileTime());
			}
		}


		#region Callback from chart Events

		/// <summary>
		/// Update calculation information, send the change to ChartCalculationChanged model.
		/// </summary>
		/// <param name="selectionTime">Measure timestamp.</param>
		/// <param name="calculationTime">Calculation timestamp.</param>
		private void UpdateCalculation(Int64 selectionTime, Int64 calculationTime) {
			List<Object> propertyArgumentsList = new List<Object>();
			propertyArgumentsList.Add(samplePresentationsControl.VisibleSamplePresentations);
			propertyArgumentsList.Add(new Int64[] { selectionTime, calculationTime });
			// The payload is a list of the visible presentations followed by an array of the
			// measure and calculation FILETIMEs, in that order.
			propertyService.NotifyPropertyListeners(Property.SAMPLE_CALCULATION, propertyArgumentsList);
		}

		/// <summary>
		/// Apply chart settings, initial y axis range and time range from application configuration.
		/// </summary>
		private void ApplyChartSettings() {
			ApplicationModel application = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
			((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.SetTemperatureYAxisRange((Double)application.MinYAxisValue, (Double)application.MaxYAxisValue);
			((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.SetTimeRange(application.TimeAxisSeconds);
			((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.SetMaxCapacity(application.SampleDataCapacity);
		}


		/// <summary>
		/// Processes the mouse click event of a chart, creates the calculation view
		/// and updates calculation and measurement .
		/// </summary>
		/// <param name="selectionChangedTime">Number representing the selected time.</param>
		/// <param name="isMeasureLine">Selected line this is measure line is not calculation line.</param>
		void SamplesChart_MouseClick(DateTime selectionChangedTime, Boolean isMeasureLine) {

			// No times available
			if (DateTime.MinValue == measureTime && DateTime.MinValue == calculationTime) {
				// The first click always sets the measure line, whatever line kind is reported.
				measureTime = selectionChangedTime;
				UpdateLegendAndStatus(ConvertDoubleToLongTime(selectionChangedTime));
			}
			// MeasureTime available but Calculation not
			else if (DateTime.MinValue != measureTime && DateTime.MinValue == calculationTime) {
				if (isMeasureLine) {
					measureTime = selectionChangedTime;
					UpdateLegendAndStatus(ConvertDoubleToLongTime(selectionChangedTime));
				}
				else {
					calculationTime = selectionChangedTime;
					// A calculation at the same second as the measure is ignored, so no zero-width
					// interval is calculated.
					if (false == (0 == measureTime.Subtract(calculationTime).TotalSeconds)) {
						ShowCalculationView();
						UpdateCalculation(measureTime.ToFileTime(), calculationTime.ToFileTime());
					}
				}
			}
			// MeasureTime and Calculation available
			else if (DateTime.MinValue != measureTime && DateTime.MinValue != calculationTime) {
				if (isMeasureLine) {
					measureTime = selectionChangedTime;
					if (false == (0 == measureTime.Subtract(calculationTime).TotalSeconds)) {
						ShowCalculationView();
						UpdateCalculation(measureTime.ToFileTime(), calculationTime.ToFileTime());
						// Here the legend only moves when the interval is non-zero; with equal
						// times neither the legend nor the calculation changes.
						UpdateLegendAndStatus(ConvertDoubleToLongTime(selectionChangedTime));
					}
				}
				else {
					calculationTime = selectionChangedTime;
					if (false == (0 == measureTime.Subtract(calculationTime).TotalSeconds)) {
						ShowCalculationView();
						UpdateCalculation(measureTime.ToFileTime(), calculationTime.ToFileTime());
					}
				}
			}
		}

		/// <summary>
		/// Processes the delete lines event of the chart, resets the measure time, calculation time, updates the legend
		/// and status bar.
		/// </summary>
		/// <param name="delete">True to delete.</param>
		/// <param name="lastDateTime">Last used measure time.</param>
		void DeleteLines(Boolean delete, DateTime lastDateTime) {
			if (delete) {
				// A null argument makes every listener, including this class, clear the lines and
				// reset both times.
				propertyService.NotifyPropertyListeners(Property.SAMPLE_CALCULATION, null);

				UpdateLegendAndStatus(lastDateTime.ToFileTime());
				measureTime = DateTime.MinValue;
				calculationTime = DateTime.MinValue;
			}
		}


		/// <summary>
		/// Processes the range of the chart control changed event.
		/// </summary>
		/// <param name="seconds">Visible time range in seconds.</param>
		void SetRange(int seconds) {

			ApplicationModel application = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
			// The visible range is written back to the application model, so the next
			// ApplyChartSettings keeps it.
			application.TimeAxisSeconds = seconds;
		}

		/// <summary>
		/// Show the calculation view.
		/// </summary>
		private void ShowCalculationView() {
			guiControl.ShowView(ViewIdentifier.SAMPLE_CALCULATION);
		}

		#endregion
	}
}
