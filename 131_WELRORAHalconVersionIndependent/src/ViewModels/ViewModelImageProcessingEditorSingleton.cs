/*
 * Holds an Add command that inserts a clone of a menu item's command into the editor registered
 * through SetEditor. Without a registered editor, or after ClearEditor, the command does nothing.
 * The clone goes right after the editor's selected command, or at the end when nothing is
 * selected, and then becomes the selection.
 */
using System;
using System.Windows.Input;

using WELRORA.Wpf.MVVM;
using static System.Diagnostics.Trace;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
	public sealed class ViewModelImageProcessingEditorSingleton
	{
		public static ViewModelImageProcessingEditorSingleton Instance { get; } = new ViewModelImageProcessingEditorSingleton();
		private ViewModelImageProcessingEditor _editor;

		public ICommand AddCommand { get; private set; }

		public ViewModelImageProcessingEditorSingleton()
		{
			AddCommand = new DelegateCommand(Add(), "ViewModelImageProcessingEditor.Add", true);
		}

		public void SetEditor(ViewModelImageProcessingEditor editor)
		{
			_editor = editor;
		}

		public void ClearEditor()
		{
			_editor = null;
		}

		private Action<object> Add()
		{
			return o =>
			{
				// Parameters that are not menu items are ignored silently, and so is any call made
				// while no editor is registered.
				if (o is ImageProcessingCommandMenuItem mi && _editor != null)
				{
					var index = -1;
					var selectedCommand = _editor.SelectedCommand;
					if (selectedCommand != null)
						index = _editor.ImageProcessingCommandList.IndexOf(selectedCommand);

					// Cloning keeps the menu's template command unshared, so each Add produces a
					// separate list entry.
					var newCommand = mi.Command.Clone();
					if (index < 0)
					{
						_editor.ImageProcessingCommandList.Add(newCommand);
						WriteLine($"Added {newCommand} to the end of the image processing commands");
					}
					else
					{
						// Example: with the selection at index 2, the new command is inserted at
						// index 3.
						_editor.ImageProcessingCommandList.Insert(index + 1, newCommand);
						WriteLine($"Added {newCommand} to {index + 1} of the image processing commands");
					}

					_editor.SelectedCommand = newCommand;
					// Remember-region commands are also registered with the program, which makes
					// them available as source or target for measure commands.
					if (newCommand is RememberNewCurrentRegionImageProcessingCommand r)
					{
						ImageProcessingProgram.AddRememberRegionCommand(r);
					}
				}
			};
		}
	}
}
