/*
 * Converts the view model's raw force, speed, average and pressure readings into display values
 * and rebinds each chart series to them. UpdateCharts first detaches the charts. Then, for each
 * collection in CompleteMeasurementsViewModel, it writes GraphValue from RawValue before binding
 * that collection. Units are read from App.SessionSettings at call time, so calling it again after
 * the settings change redraws every chart in the new units. Pressure line values are refreshed
 * last, after the pressure chart is rebound.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;


using DevExpress;
using DevExpress.Data;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Layout.Core;

using MahApps.Metro;




using Audit.Data;
using Audit.Data.ViewModels;
using Audit.Properties;



namespace Audit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DevExpress.Xpf.Ribbon.DXRibbonWindow
    {

        #region Public Methods

        public async void UpdateCharts()
        {

            // Clearing the sources first means that assigning the same collection objects later is
            // a new value for each chart rather than an unchanged one.
            ezenergyEnergyForceChart.DataSource = null;

            averagedForceSeries.DataSource = null;
            averageSpeedSeries.DataSource = null;

            ezPressureChart.DataSource = null;

            GC.WaitForFullGCComplete();

            Console.WriteLine("updating charts");


            // Each item is converted from RawValue, never from its earlier GraphValue, so repeated
            // calls do not stack conversions. Items of any other curve type keep their GraphValue
            // and appear in neither series below. For example, a list holding an EnergyForce item,
            // an EnergySpeed item and one of a third type converts only the first two.
            for (int i = 0; i < mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData.Count(); i++)
            {

                if (mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData[i].Type == CalvoMex.EZAnything.Data.CurveType.EnergyForce)
                {
                    mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData[i].GraphValue = Converter.ConvertForceUnits(mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData[i].RawValue, App.SessionSettings.EnergyForceUnits);
                }


                if (mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData[i].Type == CalvoMex.EZAnything.Data.CurveType.EnergySpeed)
                {
                    mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData[i].GraphValue = Converter.ConvertSpeedUnits(mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData[i].RawValue, App.SessionSettings.EnergySpeedUnits);
                }

            }

            // Where is deferred, so each series gets a filter over the live list rather than a
            // copy of the matching items.
            energyForceSeries.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData.Where(m => m.Type == CalvoMex.EZAnything.Data.CurveType.EnergyForce);
            energySpeedSeries.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentForceAndSpeedGraphData.Where(m => m.Type == CalvoMex.EZAnything.Data.CurveType.EnergySpeed);




            // Averages use the same session units as the raw curves, so averaged and raw force
            // lines stay comparable on one axis.
            for (int i = 0; i < mainViewModel.CompleteMeasurementsViewModel.CurrentForceAverageGraphData.Count(); i++)
            {
                mainViewModel.CompleteMeasurementsViewModel.CurrentForceAverageGraphData[i].GraphValue = Converter.ConvertForceUnits(mainViewModel.CompleteMeasurementsViewModel.CurrentForceAverageGraphData[i].RawValue, App.SessionSettings.EnergyForceUnits);
            }

            averagedForceSeries.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentForceAverageGraphData;


            for (int i = 0; i < mainViewModel.CompleteMeasurementsViewModel.CurrentSpeedAverageGraphData.Count(); i++)
            {
                mainViewModel.CompleteMeasurementsViewModel.CurrentSpeedAverageGraphData[i].GraphValue = Converter.ConvertSpeedUnits(mainViewModel.CompleteMeasurementsViewModel.CurrentSpeedAverageGraphData[i].RawValue, App.SessionSettings.EnergySpeedUnits);
            }

            averageSpeedSeries.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentSpeedAverageGraphData;



            for (int i = 0; i < mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData.Count(); i++)
            {

                // Pressure values go through this window's convert method rather than a session
                // unit setting.
                mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData[i].GraphValue = convert(mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData[i].RawValue);

            }

            ezPressureChart.DataSource = mainViewModel.CompleteMeasurementsViewModel.CurrentEZPressureGraphData;

            // Called only after every series is rebound; an empty pressure list still reaches this
            // call.
            UpdatePressureLineValues();


            Console.WriteLine("updated charts");

        }


        #endregion

        #region Commands

        #endregion

    }
}
