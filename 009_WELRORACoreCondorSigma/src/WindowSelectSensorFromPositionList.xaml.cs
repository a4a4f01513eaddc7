/*
 * Dialog for choosing one sensor position from a list of integers. OK publishes the choice in
 * SelectedSensorPosition and sets DialogResult to true. The combo box is filled only when both a
 * tester and its measurement unit exist, and it then starts on the first entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;
using System.Collections.Generic;

namespace WELRORA.CoreCondorSigma
{
    public partial class WindowSelectSensorFromPositionList : Window
    {
        public WindowSelectSensorFromPositionList()
        {
            this.InitializeComponent();
        }

        private ITester tester;

        public WindowSelectSensorFromPositionList(
            Window owner,
            ITester tester,
            IEnumerable<int> posList) : this()
        {
            if (owner != null)
            {
                this.Owner = owner;
            }

			// These early returns leave the combo box without items, so pressing OK then finds no
			// selection and the dialog stays open.
			if (tester is null)
			{
				return;
			}

			this.tester = tester;
			IMeasurementUnit mu = tester.MeasurementUnit;
			if (mu is null)
			{
				return;
			}

			this.comboSensorList.ItemsSource = posList;

			this.comboSensorList.DataContext = mu.SensorAssemblies;
			this.comboSensorList.SelectedIndex = 0;
        }

        public int? SelectedSensorPosition = null;

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// The items are boxed ints, so `as int?` gives null only when nothing is selected.
				// In that case OK does nothing.
				var selPos = this.comboSensorList.SelectedItem as int?;

				if (this.comboSensorList.IsLoaded && selPos != null)
				{
					this.DialogResult = true;

					this.SelectedSensorPosition = selPos;

					this.Close(); //this is necessary only if showNonModal. However, it doesn't harm to do it always
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
