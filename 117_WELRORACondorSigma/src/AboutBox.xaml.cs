using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using System.Windows.Controls;

using System.Windows.Forms;
using WELRORA.CondorSigma.Properties;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using DialogResult = System.Windows.Forms.DialogResult;

namespace WELRORA.CondorSigma

{
	[ComVisible(false)]
	public partial class AboutBox : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Assembly whose attributes and version are shown; assigned once by the second constructor
		/// and left null by the parameterless one.
		/// </summary>
		private readonly Assembly executingAssembly;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Backed directly by the application settings; a new value is saved at once so the folder
		/// persists between runs, while assigning the same value neither saves nor notifies.
		/// </summary>
		public string DirectoryToCheck
		{
			get => Settings.Default.DirectoryForCheckingPlatform;
			set
			{
				if (Settings.Default.DirectoryForCheckingPlatform != value)
				{
					Settings.Default.DirectoryForCheckingPlatform = value;
					Settings.Default.Save();
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Replaced as a whole list by a background task rather than edited in place, so the
		/// reference comparison in the setter is enough to raise the notification the binding
		/// needs.
		/// </summary>
		private List<AssemblyProperties> _assembliesProperties;
		public List<AssemblyProperties> AssembliesProperties
		{
			get => _assembliesProperties;
			private set
			{
				if (_assembliesProperties != value)
				{
					_assembliesProperties = value;
					OnPropertyChanged();
				}
			}
		}

		private List<AssemblyPropertiesEx> _assembliesPropertiesEx;

		public List<AssemblyPropertiesEx> AssembliesPropertiesEx
		{
			get => _assembliesPropertiesEx; 
			private set 
			{
				if (_assembliesPropertiesEx != value)
				{
					_assembliesPropertiesEx = value;
					OnPropertyChanged();
				}
			} 
		}

		private string AssemblyTitle
		{
			get
			{
				// Falls back to the entry assembly's file name when there is no title attribute or
				// its title is empty, e.g. a CodeBase ending in Tool.exe gives Tool.
				object[] customAttributes = executingAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (customAttributes.Length != 0)
				{
					AssemblyTitleAttribute assemblyTitleAttribute = (AssemblyTitleAttribute)customAttributes[0];
					if (!string.IsNullOrEmpty(assemblyTitleAttribute.Title))
					{
						return assemblyTitleAttribute.Title;
					}
				}
				return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().CodeBase);
			}
		}

		public string AssemblyVersion => executingAssembly.GetName().Version.ToString();

		public string AssemblyProduct
		{
			get
			{
				// Returns an empty string rather than null when the attribute is missing;
				// AssemblyCopyright follows the same rule.
				object[] customAttributes = executingAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (customAttributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyProductAttribute)customAttributes[0]).Product;
			}
		}

		public string AssemblyCopyright
		{
			get
			{
				object[] customAttributes = executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (customAttributes.Length == 0)
				{
					return "";
				}
				return ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
			}
		}

		public AboutBox()
		{
			InitializeComponent();
		}

		public AboutBox(Assembly executingAssembly) : this()
		{
			this.executingAssembly = executingAssembly;
			// The title depends on executingAssembly, so the field is assigned before it is built.
			Title = "About " + AssemblyTitle;
			DataContext = this;

			// The assembly scan runs off the UI thread, and its result reaches the view only
			// through the AssembliesProperties setter's PropertyChanged.
			_ = Task.Factory.StartNew(() =>
			{
				AssembliesProperties = AssemblyProperties.GetAssemblies("WELRORA");
			},
			CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		private void OnPropertyChanged([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

		private void BtnBrowseDirectoryToCheck_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(BtnBrowseDirectoryToCheck_Click));
			try
			{
				using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
				{
					// The stored folder is preselected only while it still exists on disk.
					if (Directory.Exists(DirectoryToCheck))
					{
						folderBrowserDialog.SelectedPath = DirectoryToCheck;
					}

					// Cancelling the dialog leaves the stored folder unchanged.
					if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						DirectoryToCheck = folderBrowserDialog.SelectedPath;
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void BtnCheckDirectory_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(BtnCheckDirectory_Click));
			try
			{
				await Task.Factory.StartNew(() =>
				 {
					 Utils45.LogStartBackgroundTask();

					 List<string> filenames = new List<string>();
					 // Both patterns search every subfolder, with DLLs listed before EXEs; a
					 // missing or invalid folder throws inside the task, and the await hands that
					 // exception to the catch below.
					 filenames.AddRange(Directory.GetFiles(DirectoryToCheck, "*.dll", SearchOption.AllDirectories));
					 filenames.AddRange(Directory.GetFiles(DirectoryToCheck, "*.exe", SearchOption.AllDirectories));

					 AssembliesPropertiesEx = AssemblyPropertiesEx.FromFiles(filenames);
				 },
				CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
