/*
 * Window that exposes a move API and a list of named reference positions for binding. The list is
 * loaded from application settings when the window is built and written back to them when the
 * window closes. Each position is stored in settings as one XML string, converted with
 * NamedSpecialPosition.FromXmlString and ToXmlString. The property setters raise change
 * notifications only when the reference actually changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.UtilsManaged;
using WpfUtils = WELRORA.Wpf.ControlLibrary.WpfUtils;

namespace WELRORA.CoreCondorSigma
{
    public partial class WindowToolbarPositioning : WindowNotifyPropertyChanged
	{
		private ISimpleMoveApi _simpleMoveApi;
		public ISimpleMoveApi SimpleMoveApi
		{
			get { return _simpleMoveApi; }
			set
			{
				if (_simpleMoveApi != value)
				{
					_simpleMoveApi = value;

					OnPropertyChanged(nameof(SimpleMoveApi));
				}
			}
		}

		private List<NamedSpecialPosition> _namedReferencePositions;
		public List<NamedSpecialPosition> NamedReferencePositions
		{
			get { return _namedReferencePositions; }
			set
			{
				if (_namedReferencePositions != value)
				{
					_namedReferencePositions = value;

					OnPropertyChanged(nameof(NamedReferencePositions));
				}
			}
		}

		public WindowToolbarPositioning()
		{
			this.InitializeComponent();
		}

		public WindowToolbarPositioning(Window owner, ISimpleMoveApi simpleMoveApi)
			: this()
		{
			this.Owner = owner;
			this.SimpleMoveApi = simpleMoveApi;
			try
			{
				var stringList = Settings.Default.NamedReferencePositions;
				// With nothing saved yet, four defaults named "Reference position 0" to "Reference
				// position 3" are created. Only their X, Y and Z move flags are set.
				if (stringList == null || stringList.Count == 0)
				{
					this.NamedReferencePositions = new List<NamedSpecialPosition>()
					{
						new NamedSpecialPosition()
						{
							Position = new PositionWithEnabledAxes()
							{
								MoveX = true,
								MoveY = true,
								MoveZ = true,
							},

							Name = "Reference position 0",
						},

						new NamedSpecialPosition()
						{
							Position = new PositionWithEnabledAxes()
							{
								MoveX = true,
								MoveY = true,
								MoveZ = true,
							},

							Name = "Reference position 1",
						},

						new NamedSpecialPosition()
						{
							Position = new PositionWithEnabledAxes()
							{
								MoveX = true,
								MoveY = true,
								MoveZ = true,
							},

							Name = "Reference position 2",
						},

						new NamedSpecialPosition()
						{
							Position = new PositionWithEnabledAxes()
							{
								MoveX = true,
								MoveY = true,
								MoveZ = true,
							},

							Name = "Reference position 3",
						},
					};
				}
				else
				{
					this.NamedReferencePositions = new List<NamedSpecialPosition>();
					foreach (var str in stringList)
					{
						this.NamedReferencePositions.Add(NamedSpecialPosition.FromXmlString(str));
					}
				}

				// On closing, the saved list is replaced by a new one built from the current
				// entries, so added, removed or edited entries all persist. A save error is
				// reported and the window still closes.
				this.Closing += (s, e) =>
				{
					try
					{
						Settings.Default.NamedReferencePositions = new List<string>();
						foreach (var namedPos in this.NamedReferencePositions)
						{
							Settings.Default.NamedReferencePositions.Add(namedPos.ToXmlString());
						}
						Settings.Default.Save();
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				};
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
