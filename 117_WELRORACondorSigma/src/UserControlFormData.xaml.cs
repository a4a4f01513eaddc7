/*
 * Edits a form's header data. The name and description boxes take their maximum lengths from the
 * repository. The method list is loaded only when the control raises Loaded, and is limited to the
 * tester's serial number when the machine parameters set FilterOnTester. The method combo and the
 * whole control bind to the given form, while the method-selection group binds to the shared
 * machine parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlFormData.xaml
	/// </summary>
	public partial class UserControlFormData : UserControl
	{

        private MachineParameters machineParameters;

        public UserControlFormData()
        {
            InitializeComponent();
            this.machineParameters = App.MachineParameters;
        }

        public UserControlFormData(ITesterRepository repository, FORM_Forms form, ITester tester) :
            this()
        {
             
            this.form_Name.MaxLength = repository.GetMaxLength(typeof(FORM_Forms), "FORM_Name");
            this.form_Description.MaxLength = repository.GetMaxLength(typeof(FORM_Forms), "FORM_Description"); ;

            this.Loaded += (s, e) =>
            {
                try
                { 
                    // sn stays null when FilterOnTester is off, and that null is what
                    // GetAllMethods receives.
                    string sn = null;
                    if (machineParameters.FilterOnTester)
                    {
                        sn = tester.SerialNumber;
                    }
                    List<METH_Methods> methods = repository.GetAllMethods(false, sn);
                
                    this.groupMethodSelection.DataContext = machineParameters;
                    this.comboMethods.DataContext = form;
                    this.comboMethods.ItemsSource = methods;
                    this.DataContext = form;
                }
                catch (Exception ex)
                {
                    // An error while loading is passed to Utils.HandleException, so the control
                    // still shows, but with an empty method list.
                    Utils.HandleException(ex);
                }
            };
        }
    }
}
