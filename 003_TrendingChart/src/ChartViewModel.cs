/*
 * Holds the state behind a multi-pane trending chart: a shared time window, a colour palette,
 * series collections, eleven annotation collections and the zoom, pan, scroll and cursor switches
 * a view binds to. The ChartViewModel constructor builds the commands and a viewport manager. It
 * registers every annotation collection in AnnotationCollections and subscribes to each one's
 * CollectionChanged, so any add or remove raises a property change under the matching property
 * name. SetZoomMode and SetPanMode keep zoom and pan exclusive, and construction starts in zoom
 * mode. BaseChartPaneViewModel is the abstract base for a single pane: it keeps its parent, its
 * own series list and viewport manager, and layout values whose setters skip unchanged values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Documents;
using System.Windows.Input;

using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.Annotations;

using TrendingChart;

namespace TrendingChart
{
    /// <summary>
    /// A ViewModel for the TrendingExample, based on the <see cref="BaseViewModel"/>
    /// </summary>
    public class ChartViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed palette of eleven colours. ValueColors hands out this same array instance, so
        /// changing an element through it changes what every other reader sees.
        /// </summary>
        private Color[] valueColors = new[]
        {
            System.Drawing.Color.Tomato,
            System.Drawing.Color.FromArgb(0, 128, 255),
            System.Drawing.Color.FromArgb(0, 255, 255),
            System.Drawing.Color.FromArgb(255, 128, 255),
            System.Drawing.Color.White,
            System.Drawing.Color.Lime,
            System.Drawing.Color.Silver,
            System.Drawing.Color.Yellow,
            System.Drawing.Color.FromArgb(182, 182, 109),
            System.Drawing.Color.Orange,
            System.Drawing.Color.FromArgb(155, 255, 155),
        };


        /// <summary>
        /// Neither accessor raises a property change, so a view already bound keeps showing the old
        /// array after the palette is replaced.
        /// </summary>
        public Color[] ValueColors
        {
            get { return valueColors; }
            set { valueColors = value; }
        }

        /// <summary>
        /// Set once at construction to the hour ending when the view model is created, for example
        /// 09:15 to 10:15. DateTime.Now is read twice, so the span is at least one hour and may be
        /// a few ticks longer.
        /// </summary>
        private DateRange _xAxisVisibleRange = new DateRange(DateTime.Now.AddHours(-1), DateTime.Now);
        /// <summary>
        /// Pane list for the view; the close-pane command built in the constructor removes entries
        /// from it.
        /// </summary>
        private ObservableCollection<BaseChartPaneViewModel> _chartPaneViewModels = new ObservableCollection<BaseChartPaneViewModel>();
        private bool _isScrollEnabled;
        private bool _isPanEnabled;
        private bool _isZoomEnabled;
        private bool _cursorEnabled;
        private String _verticalChartGroupId;
        /// <summary>
        /// View-model-wide viewport manager used by ZoomExtends. Each pane creates its own,
        /// separate manager in BaseChartPaneViewModel.
        /// </summary>
        private IViewportManager _viewportManager;
        /// <summary>
        /// The constructor registers these initial instances in AnnotationCollections and
        /// subscribes to their CollectionChanged events. The property setters further down assign a
        /// new instance without doing either.
        /// </summary>
        private AnnotationCollection temperatureAnnotations = new AnnotationCollection();
        private AnnotationCollection percentageAnnotations = new AnnotationCollection();
        private AnnotationCollection boolean01Annotations = new AnnotationCollection();
        private AnnotationCollection boolean02Annotations = new AnnotationCollection();
        private AnnotationCollection boolean03Annotations = new AnnotationCollection();
        private AnnotationCollection boolean04Annotations = new AnnotationCollection();
        private AnnotationCollection boolean05Annotations = new AnnotationCollection();
        private AnnotationCollection boolean06Annotations = new AnnotationCollection();
        private AnnotationCollection boolean07Annotations = new AnnotationCollection();
        private AnnotationCollection boolean08Annotations = new AnnotationCollection();
        private AnnotationCollection boolean09Annotations = new AnnotationCollection();

        /// <summary>
        /// Starts at 0 to 100. The setter raises a change on every assignment, even one equal to
        /// the current range.
        /// </summary>
        private DoubleRange temperatureYAxisRange = new DoubleRange(0, 100);

        /// <summary>
        /// Assigning a new collection raises no property change, so a bound view keeps the old
        /// instance. Adding to or removing from the existing collection does notify through
        /// ObservableCollection.
        /// </summary>
        public ObservableCollection<IChartSeriesViewModel> TemperatureChartSeries
        {
            get
            {
                return temperatureChartSeries;
            }

            set
            {
                temperatureChartSeries = value;
            }
        }

        public ObservableCollection<IChartSeriesViewModel> PercentageChartSeries
        {
            get
            {
                return percentageChartSeries;
            }

            set
            {
                percentageChartSeries = value;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these collections exist before
        /// anything can read the properties declared above them.
        /// </summary>
        private ObservableCollection<IChartSeriesViewModel> temperatureChartSeries = new ObservableCollection<IChartSeriesViewModel>();
        private ObservableCollection<IChartSeriesViewModel> percentageChartSeries = new ObservableCollection<IChartSeriesViewModel>();
        /// <summary>
        /// Unlike the temperature and percentage lists, this one holds the concrete SeriesViewModel
        /// type rather than IChartSeriesViewModel.
        /// </summary>
        private ObservableCollection<SeriesViewModel> booleanChartSeries = new ObservableCollection<SeriesViewModel>();

        public ObservableCollection<SeriesViewModel> BooleanChartSeries
        {
            get
            {
                return booleanChartSeries;
            }

            set
            {
                booleanChartSeries = value;
            }
        }



        /// <summary>
        /// Filled by the constructor in a fixed order. Index 0 is temperature, 1 is percentage, and
        /// 2 through 10 are boolean01 through boolean09, so boolean05 sits at index 6.
        /// </summary>
        public List<AnnotationCollection> AnnotationCollections { get; } = new List<AnnotationCollection>();

        public ChartViewModel()
        {
            // Each command wraps a private method of this class, and ZoomExtentsCommand runs a 500
            // ms animated zoom to extents.
            ZoomModeCommand = new ActionCommand(SetZoomMode);
            PanModeCommand = new ActionCommand(SetPanMode);
            ZoomExtentsCommand = new ActionCommand(ZoomExtends);
            // A new GUID string is made per instance, so two ChartViewModel objects never start
            // with the same group id.
            _verticalChartGroupId = Guid.NewGuid().ToString();
            _viewportManager = new DefaultViewportManager();

            ActionCommand<IChildPane> closePaneCommand =
                new ActionCommand<IChildPane>((paneViewModel) =>
                {
                    // The cast throws InvalidCastException if the pane is not a
                    // BaseChartPaneViewModel. A pane that is not in the list is ignored, because
                    // Remove then returns false.
                    ChartPaneViewModels.Remove((BaseChartPaneViewModel)paneViewModel);
                });

            // The order of these Add calls fixes the indices of AnnotationCollections; reordering
            // them shifts every index after the change.
            AnnotationCollections.Add(temperatureAnnotations);
            AnnotationCollections.Add(percentageAnnotations);
            AnnotationCollections.Add(boolean01Annotations);
            AnnotationCollections.Add(boolean02Annotations);
            AnnotationCollections.Add(boolean03Annotations);
            AnnotationCollections.Add(boolean04Annotations);
            AnnotationCollections.Add(boolean05Annotations);
            AnnotationCollections.Add(boolean06Annotations);
            AnnotationCollections.Add(boolean07Annotations);
            AnnotationCollections.Add(boolean08Annotations);
            AnnotationCollections.Add(boolean09Annotations);


            // Each handler turns any add, remove, replace or reset into a property change named
            // after the matching public property, so bindings on that property read it again.
            temperatureAnnotations.CollectionChanged += temperatureAnnotations_CollectionChanged;
            percentageAnnotations.CollectionChanged += percentageAnnotations_CollectionChanged;
            boolean01Annotations.CollectionChanged += boolean01Annotations_CollectionChanged;
            boolean02Annotations.CollectionChanged += boolean02Annotations_CollectionChanged;
            boolean03Annotations.CollectionChanged += boolean03Annotations_CollectionChanged;
            boolean04Annotations.CollectionChanged += boolean04Annotations_CollectionChanged;
            boolean05Annotations.CollectionChanged += boolean05Annotations_CollectionChanged;
            boolean06Annotations.CollectionChanged += boolean06Annotations_CollectionChanged;
            boolean07Annotations.CollectionChanged += boolean07Annotations_CollectionChanged;
            boolean08Annotations.CollectionChanged += boolean08Annotations_CollectionChanged;
            boolean09Annotations.CollectionChanged += boolean09Annotations_CollectionChanged;

            // These direct field writes raise no notification. SetZoomMode then goes through the
            // properties, so IsPanEnabled and IsZoomEnabled changes are raised.
            _cursorEnabled = true;
            _isScrollEnabled = false;
            // The view model starts with zoom on, pan off, cursor on and scroll off.
            SetZoomMode();
        }

        /// <summary>
        /// The string must equal the property name exactly; a misspelt name raises an event that no
        /// binding listens for.
        /// </summary>
        private void temperatureAnnotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("TemperatureAnnotations");

        }

        private void percentageAnnotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("PercentageAnnotations");
        }

        /// <summary>
        /// The nine boolean handlers follow the same pattern, each raising a change for its own
        /// BooleanNNAnnotations property.
        /// </summary>
        private void boolean01Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean01Annotations");
        }

        private void boolean02Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean02Annotations");
        }

        private void boolean03Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean03Annotations");
        }

        private void boolean04Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean04Annotations");
        }

        private void boolean05Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean05Annotations");
        }

        private void boolean06Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean06Annotations");
        }

        private void boolean07Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean07Annotations");
        }

        private void boolean08Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean08Annotations");
        }

        private void boolean09Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Boolean09Annotations");
        }

        /// <summary>
        /// The animation runs on _viewportManager for the whole chart, not on any pane's own
        /// ViewportManager.
        /// </summary>
        private void ZoomExtends()
        {
            this._viewportManager.AnimateZoomExtents(TimeSpan.FromMilliseconds(500));
        } 

        public IEnumerable<string> AllThemes
        {
            get { return ThemeManager.AllThemes; }
        }

        public ICommand ZoomModeCommand { get; private set; }
        public ICommand PanModeCommand { get; private set; }
        public ICommand ZoomExtentsCommand { get; private set; }

        /// <summary>
        /// Ordinal string equality stops repeat notifications when the same id is assigned again.
        /// </summary>
        public string VerticalChartGroupId
        {
            get { return _verticalChartGroupId; }
            set
            {
                if (_verticalChartGroupId == value)
                {
                    return;
                }
                _verticalChartGroupId = value;
                OnPropertyChanged("VerticalChartGroupId");
            }
        }

        /// <summary>
        /// The static object.Equals returns true for the same reference or for two nulls, and
        /// otherwise defers to DateRange's own Equals. That comparison decides whether a new range
        /// counts as unchanged.
        /// </summary>
        public DateRange SharedXVisibleRange
        {
            get { return _xAxisVisibleRange; }
            set
            {
                if (Equals(_xAxisVisibleRange, value))
                {
                    return;
                }
                _xAxisVisibleRange = value;
                OnPropertyChanged("SharedXVisibleRange");
            }
        }

        public DoubleRange TemperatureYAxisRange
        {
            get
            {
                return temperatureYAxisRange;
            }

            set
            {
                temperatureYAxisRange = value;
                OnPropertyChanged("TemperatureYAxisRange");
            }
        }

        /// <summary>
        /// There is no equality check, so assigning the current instance still raises a change.
        /// CollectionChanged stays attached to the instance created at construction.
        /// </summary>
        public AnnotationCollection TemperatureAnnotations
        {
            get
            {
                return temperatureAnnotations;
            }

            set
            {
                temperatureAnnotations = value;
                OnPropertyChanged("TemperatureAnnotations");
            }
        }

        public AnnotationCollection PercentageAnnotations
        {
            get
            {
                return percentageAnnotations;
            }

            set
            {
                percentageAnnotations = value;
                OnPropertyChanged("PercentageAnnotations");
            }
        }

        /// <summary>
        /// Boolean01 through Boolean09 mirror TemperatureAnnotations: each setter replaces the
        /// field and notifies without checking equality.
        /// </summary>
        public AnnotationCollection Boolean01Annotations
        {
            get
            {
                return boolean01Annotations;
            }

            set
            {
                boolean01Annotations = value;
                OnPropertyChanged("Boolean01Annotations");
            }
        }

        public AnnotationCollection Boolean02Annotations
        {
            get
            {
                return boolean02Annotations;
            }

            set
            {
                boolean02Annotations = value;
                OnPropertyChanged("Boolean02Annotations");
            }
        }

        public AnnotationCollection Boolean03Annotations
        {
            get
            {
                return boolean03Annotations;
            }

            set
            {
                boolean03Annotations = value;
                OnPropertyChanged("Boolean03Annotations");
            }
        }

        public AnnotationCollection Boolean04Annotations
        {
            get
            {
                return boolean04Annotations;
            }

            set
            {
                boolean04Annotations = value;
                OnPropertyChanged("Boolean04Annotations");
            }
        }

        public AnnotationCollection Boolean05Annotations
        {
            get
            {
                return boolean05Annotations;
            }

            set
            {
                boolean05Annotations = value;
                OnPropertyChanged("Boolean05Annotations");
            }
        }

        public AnnotationCollection Boolean06Annotations
        {
            get
            {
                return boolean06Annotations;
            }

            set
            {
                boolean06Annotations = value;
                OnPropertyChanged("Boolean06Annotations");
            }
        }

        public AnnotationCollection Boolean07Annotations
        {
            get
            {
                return boolean07Annotations;
            }

            set
            {
                boolean07Annotations = value;
                OnPropertyChanged("Boolean07Annotations");
            }
        }

        public AnnotationCollection Boolean08Annotations
        {
            get
            {
                return boolean08Annotations;
            }

            set
            {
                boolean08Annotations = value;
                OnPropertyChanged("Boolean08Annotations");
            }
        }

        public AnnotationCollection Boolean09Annotations
        {
            get
            {
                return boolean09Annotations;
            }

            set
            {
                boolean09Annotations = value;
                OnPropertyChanged("Boolean09Annotations");
            }
        }

        /// <summary>
        /// Only a different collection reference is treated as a change; assigning the same
        /// instance is ignored.
        /// </summary>
        public ObservableCollection<BaseChartPaneViewModel> ChartPaneViewModels
        {
            get { return _chartPaneViewModels; }
            set
            {
                if (_chartPaneViewModels == value)
                {
                    return;
                }
                _chartPaneViewModels = value;
                OnPropertyChanged("ChartPaneViewModels");
            }
        }

        /// <summary>
        /// These mode flags have no equality guard, so every assignment notifies, including
        /// SetPanMode or SetZoomMode run while already in that mode.
        /// </summary>
        public bool IsPanEnabled
        {
            get { return _isPanEnabled; }
            set
            {
                _isPanEnabled = value;
                OnPropertyChanged("IsPanEnabled");
            }
        }

        public bool IsScrollEnabled
        {
            get { return _isScrollEnabled; }
            set
            {
                _isScrollEnabled = value;
                OnPropertyChanged("IsScrollEnabled");
            }
        }

        public bool IsZoomEnabled
        {
            get { return _isZoomEnabled; }
            set
            {
                _isZoomEnabled = value;
                OnPropertyChanged("IsZoomEnabled");
            }
        }

        public bool CursorEnabled
        {
            get { return _cursorEnabled; }
            set
            {
                _cursorEnabled = value;
                OnPropertyChanged("CursorEnabled");
            }
        }

        /// <summary>
        /// Pan is switched on before zoom is switched off, so listeners reacting to the first
        /// notification briefly see both flags true.
        /// </summary>
        private void SetPanMode()
        {
            IsPanEnabled = true;
            IsZoomEnabled = false;
        }

        /// <summary>
        /// Pan is switched off first, so between the two notifications both flags read false.
        /// </summary>
        private void SetZoomMode()
        {
            IsPanEnabled = false;
            IsZoomEnabled = true;
        }
    }

    /// <summary>
    /// Base for a single pane in the parent's ChartPaneViewModels. A subclass supplies the parent
    /// through the protected constructor and fills ChartSeriesViewModels.
    /// </summary>
    public abstract class BaseChartPaneViewModel : BaseViewModel, IChildPane
    {
        private readonly ChartViewModel _parentViewModel;
        private string _title;
        private readonly ObservableCollection<IChartSeriesViewModel> _chartSeriesViewModels = new ObservableCollection<IChartSeriesViewModel>();
        private string _yAxisTextFormatting;
        private bool _isFirstChartPane;
        private bool _isLastChartPane;
        /// <summary>
        /// NaN marks a height that has not been set.
        /// </summary>
        private double _height = double.NaN;

        protected BaseChartPaneViewModel(ChartViewModel parentViewModel)
        {
            // The parent reference is fixed for the pane's lifetime, since the field is readonly
            // and has no setter.
            _parentViewModel = parentViewModel;
            // Each pane gets its own manager. The property is settable, so a subclass or view can
            // replace it, and replacing it raises no notification.
            ViewportManager = new DefaultViewportManager();
        }

        public ChartViewModel ParentViewModel
        {
            get { return _parentViewModel; }
        }

        /// <summary>
        /// The reference cannot be replaced, so series are added or removed in place on this
        /// collection.
        /// </summary>
        public ObservableCollection<IChartSeriesViewModel> ChartSeriesViewModels
        {
            get { return _chartSeriesViewModels; }
        }

        public IViewportManager ViewportManager { get; set; }

        public string YAxisTextFormatting
        {
            get { return _yAxisTextFormatting; }
            set
            {
                if (_yAxisTextFormatting == value)
                {
                    return;
                }
                _yAxisTextFormatting = value;
                OnPropertyChanged("YAxisTextFormatting");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                {
                    return;
                }
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Both flags ignore repeated equal values. Which pane is first or last is set from
        /// outside; nothing in this class computes it.
        /// </summary>
        public bool IsFirstChartPane
        {
            get { return _isFirstChartPane; }
            set
            {
                if (_isFirstChartPane == value)
                {
                    return;
                }
                _isFirstChartPane = value;
                OnPropertyChanged("IsFirstChartPane");
            }
        }

        public bool IsLastChartPane
        {
            get { return _isLastChartPane; }
            set
            {
                if (_isLastChartPane == value)
                {
                    return;
                }
                _isLastChartPane = value;
                OnPropertyChanged("IsLastChartPane");
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                // Since double.Epsilon is the smallest positive double, only an exact match is
                // skipped. From the NaN start, Math.Abs(NaN - 200) is NaN and NaN < Epsilon is
                // false, so the first assignment always notifies, and so does assigning NaN again.
                if (Math.Abs(_height - value) < double.Epsilon)
                {
                    return;
                }
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        public void ZoomExtents()
        {
        }              

        /// <summary>
        /// A plain auto-property: assigning it raises no change notification, so it should be set
        /// before the view binds to it.
        /// </summary>
        public ICommand ClosePaneCommand { get; set; }
    }
}
