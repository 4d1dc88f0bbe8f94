/*
 * Builds one chart presentation per valid sample configuration item and decides which of them the
 * trending chart and its legend panels show. ChangeLegendValues, Update and ReloadConfiguration
 * first call CheckInitControls, which fills allSamplePresentations from the configuration models
 * only while that list is empty, and then runs ReloadConfiguration. ReloadConfiguration applies
 * the current sample-view user configuration, which picks the visible presentations and gives them
 * a color or an index, and then rebuilds the per-type legend panels. Every control in the legend
 * panel tree gets one shared click handler that opens the settings dialog for the clicked sample
 * type. Clear empties both lists, so the next entry point rebuilds from configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Galdetor.Model;
using System.Drawing;
using Galdetor.Configuration;
using Galdetor.Data;
using TrendingChart;
using Galdetor.Framework;

namespace Galdetor.Gui.Chart
{
    /// <summary>
    /// Class ChartPresentationsControl
    /// 
    /// Manages all chart presentations, ie one sample can have one presentation in the trending chart 
    /// and another in the trending chart legends.
    /// </summary>
    public class ChartPresentationsControl
    {
        ModelCache modelCache;
        //Colors for the chart sample values
        private static Color[] valueColors = new Color[]
        {
            System.Drawing.Color.Tomato,            //0
            System.Drawing.Color.FromArgb(0,128,255),//1
            System.Drawing.Color.FromArgb(0,255,255),//2
            System.Drawing.Color.FromArgb(255,128,255),//3
            System.Drawing.Color.White,             //4
            System.Drawing.Color.Lime,              //5
            System.Drawing.Color.Silver,            //6
            System.Drawing.Color.Yellow,            //7
            System.Drawing.Color.FromArgb(182,182,109), //8
            System.Drawing.Color.Orange,            //9 
            System.Drawing.Color.FromArgb(155,255,155), //10
        };

        /// <summary>
        /// Every presentation built from configuration, in configuration order. Its being empty is
        /// what makes CheckInitControls build, and GetSamplePresentation counts positions in this
        /// order.
        /// </summary>
        private List<ChartPresentation> allSamplePresentations = new List<ChartPresentation>();
        /// <summary>
        /// Rebuilt by ApplyUserConfiguration, grouped by sample type in enum order.
        /// RefillLegendPanels adds exactly these legend controls to the panels.
        /// </summary>
        private List<ChartPresentation> visibleSamplePresentations = new List<ChartPresentation>();

        /// <summary>
        /// Root of the tree that receives and loses the click handler. Legend controls must sit
        /// below it to get the handler.
        /// </summary>
        private Panel legendPanel;
        /// <summary>
        /// Must hold a panel for each sample type a visible presentation maps to.
        /// RefillLegendPanels indexes it directly, so a missing type throws KeyNotFoundException.
        /// </summary>
        private Dictionary<SampleType, FlowLayoutPanel> valueTypeLegendPanels;

        /// <summary>
        /// Created once in the constructor and passed to both AddClickHandlers and
        /// RemoveClickHandlers, so removal targets the same handler that was added.
        /// </summary>
        private EventHandler legendPanel_Click;
        
        public List<ChartPresentation> AllSamplePresentations
        {
            get
            {
                return allSamplePresentations;
            }
        }

        public List<ChartPresentation> VisibleSamplePresentations
        {
            get
            {
                return visibleSamplePresentations;
            }
        }

        /// <summary>
        /// Null until set. Null or Diagnostic makes the first build call SetMaxCapacity on the
        /// chart control.
        /// </summary>
        private DataSource? dataSource = null;

        public DataSource? SampleDataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
            }
        }

        public ChartPresentationsControl(ModelCache modelCache, Panel legendPanel, Dictionary<SampleType, FlowLayoutPanel> valueTypeLegendPanels)
        {
            this.modelCache = modelCache;
            this.legendPanel = legendPanel;
            this.valueTypeLegendPanels = valueTypeLegendPanels;

            // Built here rather than in each refill, so the same delegate instance is used for
            // every add and remove.
            legendPanel_Click = new EventHandler(LegendPanel_Click);
        }


        /// <summary>
        /// Private method used for adding click handlers recursively down trough 
        /// the legend panel structure (when user wished to change sample settings)
        /// </summary>
        private void AddClickHandlers(Control control, EventHandler mouseEventHandler)
        {
            // Walks the whole subtree depth first. The panel and each nested control at any depth
            // get the handler once per call.
            if (control != null)
            {
                control.Click += mouseEventHandler;

                foreach (Control childControl in control.Controls)
                {
                    AddClickHandlers(childControl, mouseEventHandler);
                }              
            }
        }

        /// <summary>
        /// Private method used for removing click handlers recursively down trough 
        /// the legend panel structure (when reloading configuration, then we need
        /// to remove the old handlers)
        /// </summary>
        private void RemoveClickHandlers(Control control, EventHandler mouseEventHandler)
        {
            if(control != null)
            {
                 // Removing a handler that is not attached leaves the event unchanged, so this is
                 // harmless on controls added since the last refill.
                 control.Click -= mouseEventHandler;

                 foreach (Control childControl in control.Controls)
                 {
                     RemoveClickHandlers(childControl, mouseEventHandler);
                 }      
            }
        }

        /// <summary>
        /// Series are cleared while the list still holds the presentations. After the lists are
        /// emptied, the next CheckInitControls builds new presentations from configuration.
        /// </summary>
        public void Clear()
        {
            ClearSeries();
            ClearLegendPanels();
            this.allSamplePresentations.Clear();
            this.visibleSamplePresentations.Clear();
        }

        /// <summary>
        /// Hidden presentations are updated too, because the loop covers allSamplePresentations
        /// rather than the visible list.
        /// </summary>
        public void ChangeLegendValues(long fileTimeStamp)
        {          
            this.CheckInitControls();
            foreach (ChartPresentation samplePresentation in this.allSamplePresentations)
            {
                samplePresentation.UpdateLegend(fileTimeStamp);
            }
        }

        /// <summary>
        /// Only ensures the presentations exist. Once the list is filled this does nothing.
        /// </summary>
        public void Update()
        {
            this.CheckInitControls();
        }

        public void ReloadConfiguration()
        {
            // On the very first call this builds and already runs a nested ReloadConfiguration.
            // The two steps below then apply the configuration and refill the legends a second
            // time.
            this.CheckInitControls();
            this.ApplyUserConfiguration();
            //fill legend panels
            legendPanel.SuspendLayout();
            // Layout is suspended around the refill so the many Controls.Add calls lay out once on
            // ResumeLayout.
            RefillLegendPanels();
            legendPanel.ResumeLayout();
        }

        public void EndSeries()
        {
            // Only sets a break flag on each presentation. The gap appears in the line when that
            // presentation next adds a value.
            foreach (ChartPresentation chartPresentation in this.allSamplePresentations)
            {
                chartPresentation.BreakLine();
            }
        }

        /*
         * Private methods
         */
        private void CheckInitControls()
        {
            // Building is keyed on emptiness alone. If no item yields a presentation, the list
            // stays empty and the next call scans the configuration again.
            if (this.allSamplePresentations.Count == 0)
            {
                ConfigurationModel[] configModels = modelCache.GetConfigurationModels(ModelIdentifier.SAMPLE);

                if (configModels.Length != 0)
                {             
                    if (this.dataSource == null || this.dataSource == DataSource.Diagnostic)
                    {                   
                        ((GaldetorMainView)GuiControl.TopLevelForm).ChartControl.SetMaxCapacity();
                    }

                    foreach (ConfigurationModel configurationModel in configModels)
                    {
                        // One data model per device, shared by all of that device's configuration
                        // items.
                        DataModel dataModel = modelCache.GetDataModel(ModelIdentifier.SAMPLE, configurationModel.DeviceIdentifier);                    
                        foreach (ConfigurationItem configurationItem in configurationModel.ConfigurationItems)
                        {                                               
                            // GroupNbr is cast as a raw number. IsDefined drops values with no
                            // SampleType member, and defined members other than the three switch
                            // cases also produce no presentation.
                            SampleType sampleType = (SampleType)configurationItem.GroupNbr;
                            //don't accept configuration items with "illegal" group nbr
                            if (Enum.IsDefined(typeof(SampleType), sampleType))
                            {
                                DataCollectionItem dataCollectionItem = new DataCollectionItem(configurationItem, dataModel);
                                GaldetorMainView mainView = GuiControl.TopLevelForm as GaldetorMainView;
                                switch (sampleType)
                                {                                    
                                    case SampleType.TEMPERATURE:
                                        // Constructing a presentation adds a series to the chart
                                        // control and loads the data model's existing rows into
                                        // it, so the chart fills during this loop.
                                        allSamplePresentations.Add(new ChartPresentation(mainView.ChartControl, TrendingChart.ChartType.Temperature, dataCollectionItem));
                                        break;
                                    case SampleType.PERCENTAGE:
                                        allSamplePresentations.Add(new ChartPresentation(mainView.ChartControl, TrendingChart.ChartType.Percentage, dataCollectionItem));
                                        break;
                                    case SampleType.BOOLEAN:
                                        allSamplePresentations.Add(new ChartPresentation(mainView.ChartControl, TrendingChart.ChartType.Boolean, dataCollectionItem));
                                        break;
                                }
                            }
                        }                   
                    }
                    // Runs inside the build step, and ReloadConfiguration calls back here, so it
                    // runs only when at least one item had a valid group number.
                    if (this.allSamplePresentations.Count != 0)
                    {
                        // The nested call finds the list filled, so its own CheckInitControls
                        // returns at once and the recursion stops after one level.
                        this.ReloadConfiguration();
                    }
                }
            }
        }


        private void RefillLegendPanels()
        {
            this.ClearLegendPanels();
            foreach (ChartPresentation samplePresentation in this.visibleSamplePresentations)
            {
                // The cast relies on each ChartType having the same numeric value as its
                // SampleType. A mismatch picks another type's panel or throws
                // KeyNotFoundException.
                this.valueTypeLegendPanels[(SampleType)samplePresentation.ChartType].Controls.Add(samplePresentation.LegendControl);
            }
            // Handlers are attached after the legend controls are added, so the new controls are
            // included in the walk.
            AddClickHandlers(legendPanel, legendPanel_Click);
        }

        private void ClearLegendPanels()
        {
            // Handlers are removed before the legend controls are detached. In the other order,
            // detached controls would keep the handler and get a second one when
            // RefillLegendPanels adds them back.
            RemoveClickHandlers(legendPanel, legendPanel_Click);
            foreach (KeyValuePair<SampleType, FlowLayoutPanel> legendPanelEntry in valueTypeLegendPanels)
            {
                legendPanelEntry.Value.Controls.Clear();
            }
        }

        private void ClearSeries()
        {
            foreach (ChartPresentation samplePresentation in this.allSamplePresentations)
            {
                samplePresentation.Clear();
            }
        }

        /// <summary>
        /// Visibility is decided per sample type from the current sample view. A presentation that
        /// no configuration item matches is left in whatever Visible state it had before.
        /// </summary>
        private void ApplyUserConfiguration()
        {
            GaldetorMainView mainView = GuiControl.TopLevelForm as GaldetorMainView;
            //set the visible time range properties
            mainView.ChartControl.SetVisibleRange();

            ApplicationModel applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
            UserConfigurationModel userConfigurationModel = modelCache.GetUserConfigurationModel(ModelIdentifier.SAMPLEVIEW);

            //visible presentations are collected only to find out which one where removed
            this.visibleSamplePresentations.Clear();

            // Enum.GetValues yields members in numeric order, which fixes the type order of
            // visibleSamplePresentations.
            foreach (SampleType sampleType in Enum.GetValues(typeof(SampleType)))
            {
                if (sampleType == SampleType.BOOLEAN)
                {
                    // Boolean positions are reset before any Boolean presentation is shown with a
                    // new index.
                    mainView.ChartControl.ResetBooleanPositions();
                }
                
                //resume the visible items in this loop
                List<ChartPresentation> sampleTypeVisibleSamplePresentations = new List<ChartPresentation>();

                foreach (SampleViewConfigurationItem sampleViewConfigurationItem 
                    in userConfigurationModel.GetSampleViewConfigurationItems(SampleViewType.CURRENT_SAMPLEVIEW, sampleType))
                {
                    // A null lookup means the item names a presentation that does not exist, and
                    // the item is skipped.
                    ChartPresentation samplePresentation = GetSamplePresentation(sampleViewConfigurationItem);
                    if (samplePresentation != null)
                    {
                        // Shown only if marked visible, under the type's visible cap and at or
                        // below the application user level. With a cap of 3 and five qualifying
                        // items, the first three are shown with positions 0, 1 and 2, and the last
                        // two are hidden.
                        if (sampleViewConfigurationItem.Visible 
                            && SampleViewConfigurationItems.GetMaxVisibleItems(sampleType)
                            > sampleTypeVisibleSamplePresentations.Count
                            && sampleViewConfigurationItem.UserLevel <= applicationModel.UserLevel)
                        {
                            //visible items must add color and index
                            ApplyColorAndIndex(samplePresentation, sampleTypeVisibleSamplePresentations.Count);
                            // Showing enables the series with the presentation's current
                            // ValueIndex, which is why color and index are applied on the line
                            // before.
                            samplePresentation.Visible = true;
                            sampleTypeVisibleSamplePresentations.Add(samplePresentation);
                        }
                        else
                        {
                            //Due to several reasons could an item not be visible
                            samplePresentation.Visible = false;
                        }
                    }
                }
                // Each type's visible presentations are appended in sample-view order.
                visibleSamplePresentations.AddRange(sampleTypeVisibleSamplePresentations); 
            }
        }

        /// <summary>
        /// presentationIndex is the position among visible presentations of one type. For colors it
        /// must stay below 11, the length of valueColors.
        /// </summary>
        private void ApplyColorAndIndex(ChartPresentation presentation, int presentationIndex)
        {
            if (presentation.ChartType == TrendingChart.ChartType.Boolean)
            {
                // For Boolean presentations the index also sets the legend color. Index 2 or 3
                // gives 2/2%2 = 1 and a light yellow, while index 0, 1 or 4 gives white.
                presentation.ValueIndex = presentationIndex;
            }
            else
            {
                // Positions map straight to the table, so the first visible presentation is Tomato
                // and the fifth is White.
                presentation.PresentationColor = valueColors[presentationIndex];  
            }         
        }

        /// <summary>
        /// Retrieve the sample presentation connected to <paramref name="sampleViewConfigurationItem"/>
        /// </summary>
        private ChartPresentation GetSamplePresentation(SampleViewConfigurationItem sampleViewConfigurationItem)
        {
            // Counts only presentations of the item's type, in configuration order. With
            // presentations T-a, P-b and T-c, a TEMPERATURE item with Index 1 and name c matches
            // T-c.
            int index = 0;
            //Using allSamplePresentations since method resides in the context of updating configuration 
            foreach (ChartPresentation samplePresentation in this.allSamplePresentations)
            {
                if ((SampleType)samplePresentation.ChartType == sampleViewConfigurationItem.SampleType)
                {
                    // Position and name must both agree. If the name at the given position
                    // differs, index keeps rising past it, so no later presentation can match and
                    // the method returns null.
                    if (index == sampleViewConfigurationItem.Index 
                        && samplePresentation.SampleCollectionItem.ConfigurationItem.Name == sampleViewConfigurationItem.Name
                        && sampleViewConfigurationItem.DeviceIdentifier == sampleViewConfigurationItem.DeviceIdentifier)                       
                    {
                        return samplePresentation;
                    }
                    index++;
                }
            }           
            return null;
        }

        /// <summary>
        /// Method LegendPanel_Click
        /// 
        /// Should be hooked on legend panel and its single controls. Shows the sample properties dialog.
        /// </summary>
        private void LegendPanel_Click(object sender, EventArgs e)
        {
            // A click should be possible on flowlayout panel or its controls 
            // to show variable dialog. 
            // But this method should not be called from something else so this check is made:
            Control senderEntity = sender as Control;
            // Every type's panel is checked, so a click is traced to the flow panel that owns the
            // clicked control.
            foreach(KeyValuePair<SampleType, FlowLayoutPanel> entry in valueTypeLegendPanels)
            {
                // Matches the flow panel itself, a legend control directly in it, or a control one
                // level inside a legend control. Deeper controls and the outer legend panel match
                // no entry, so clicks on them open no dialog.
                if( entry.Value == sender ||
                    entry.Value.Controls.Contains(senderEntity) ||
                    entry.Value.Controls.Contains(senderEntity.Parent))
                    {
                        // Types whose visible cap is zero never open the dialog.
                        if (SampleViewConfigurationItems.GetMaxVisibleItems(entry.Key) > 0)
                        {
                            ShowSampleSettings(entry.Key);
                        }
                    }
            }
        }

        /// <summary>
        /// Method ShowSampleSettings
        /// 
        /// Present dialog for user to change or reset variable settings in the chosen chart legend
        /// </summary>
        /// <param name="sampleType"></param>
        private void ShowSampleSettings(SampleType sampleType)
        {
            LegendSettingsView legendSettings 
                = new LegendSettingsView(ApplicationExpert.Instance.LanguageDictionary, sampleType, modelCache);
            // The dialog is modal with the main form as owner, so this handler blocks until the
            // user closes it.
            legendSettings.ShowDialog(GuiControl.TopLevelForm);
        }
    }
}
