/*
 * Provides one shared set of WPF commands for the result code group editor. The commands add and
 * delete codes in the selected group, attach or remove a code's picture, select a code from the
 * keyboard, and reorder codes by drag and drop. Every handler reads and writes the shared
 * AvailableSPCModelCollections state, chiefly ResultcodeGroupEditorSettings and the
 * AvailableResultcodesWithPicture list. Drag and drop works only in edit mode and only in this
 * order: PreviewLeftMouseButton records the start point and arms _draggingcode, MouseMove starts
 * DoDragDrop once the pointer passes the drag threshold, and DropResultcode swaps the two codes
 * and disarms the flag. Keyboard selection is ignored in edit mode.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.Services;
using System.Diagnostics;
using WELRORA.Wpf.MVVM;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.SPCModel.ViewModels
{
    public class ResultcodeCommands
    {
        /// <summary>
        /// Format name under which the dragged ResultcodeWithPicture is stored in the DataObject.
        /// MouseMove writes it, and DragEnterResultcodes and DropResultcode test for it, so all
        /// three must use the same key.
        /// </summary>
        private const String const_drag_item = "drag_item";

        /// <summary>
        /// Pointer position when the left button went down, taken relative to the root element.
        /// MouseMove compares later positions with it to decide when a drag begins.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Set by a left button press in edit mode and cleared only by DropResultcode. MouseMove
        /// starts a drag only while it is set.
        /// </summary>
        private bool _draggingcode;

        public ICommand AddResultcodeToGroupCommand { get; private set;  }
        public ICommand DeleteResultcodeFromGroupCommand { get; private set;  }
        public ICommand GetResultcodePictureCommand { get; private set;  }
        public ICommand DelResultcodePictureCommand { get; private set;  }
        public ICommand EditAutoGradeScriptCommand { get; private set;  }
        public ICommand ExecuteAutoGradeScriptCommand { get; private set;  }
        public ICommand LoadResultcodesCommand { get; private set; }
        public ICommand SelectResultcodeCommand { get; private set; }
        public ICommand PreviewLeftMouseButtonCommand { get; private set; }
        public ICommand MouseMoveCommand { get; private set; }
        public ICommand DragEnterResultcodesCommand { get; private set; }
        public ICommand DropResultcodeCommand { get; private set; }

        /// <summary>
        /// Single shared instance. The constructor is private, so bindings go through this
        /// property, and the drag fields above are shared by every user of these commands.
        /// </summary>
        public static ResultcodeCommands AvailableResultcodeCommands { get; } = new ResultcodeCommands();

        private ResultcodeCommands()
        {
            InitCommands();
        }

        private void InitCommands()
        {
            // Each command is given a name of the form 'ResultcodeCommands.MethodName'.
            String category = nameof(ResultcodeCommands);

            AddResultcodeToGroupCommand = new RelayCommand(AddResultcodeToGroup,
                category + "." + nameof(AddResultcodeToGroup));

            // DeleteResultcodeFromGroup() is called here and the Action<object> it returns is
            // passed in, unlike the RelayCommands, which take a parameterless method group.
            DeleteResultcodeFromGroupCommand = new DelegateCommand(DeleteResultcodeFromGroup(),
                category + "." + nameof(DeleteResultcodeFromGroup));

            GetResultcodePictureCommand = new DelegateCommand(GetResultcodePicture(),
                category + "." + nameof(GetResultcodePicture));

            DelResultcodePictureCommand = new DelegateCommand(DelResultcodePicture(),
                category + "." + nameof(DelResultcodePicture));

            EditAutoGradeScriptCommand = new DelegateCommand(EditAutoGradeScript(),
                category + "." + nameof(EditAutoGradeScript));

            ExecuteAutoGradeScriptCommand = new DelegateCommand(ExecuteAutoGradeScript(),
                category + "." + nameof(ExecuteAutoGradeScript));

            LoadResultcodesCommand = new RelayCommand(LoadedResultcodes,
                category + "." + nameof(LoadedResultcodes));

            SelectResultcodeCommand = new DelegateCommand(SelectResultcode(),
                category + "." + nameof(SelectResultcode), false);

            PreviewLeftMouseButtonCommand = new DelegateCommand(PreviewLeftMouseButton(),
                category + "." + nameof(PreviewLeftMouseButton), false);

            MouseMoveCommand = new DelegateCommand(MouseMove(),
                category + "." + nameof(MouseMove), false);

            DragEnterResultcodesCommand = new DelegateCommand(DragEnterResultcodes(),
                category + "." + nameof(DragEnterResultcodes), false);

            DropResultcodeCommand = new DelegateCommand(DropResultcode(),
                category + "." + nameof(DropResultcode));
        }

        private void LoadedResultcodes()
        {
            // The wrapper sets FocusResultcodes to false and then back to true, so bindings on
            // that property see a change even when it was already true.
            AvailableSPCModelCollections.ResultcodeGroupEditorSettings.WrapAroundResultcodesFocussing(() =>
            {
                //Do nothing just trigger focus result codes
            });
        }

        /// <summary>
        /// Does nothing when no group is selected. Otherwise it asks the data provider to insert a
        /// new code into that group, wraps the result (which also tries to load its picture) and
        /// appends it to the visible list.
        /// </summary>
        private void AddResultcodeToGroup()
        {
            int? selgroupnr = AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedSPCResultcodeGroup?.GroupNr;
            if (selgroupnr.HasValue)
            {
                // A null data provider or a null insert result both leave the list unchanged.
                ISPCResultcode spcresultcode = SPCModel.GetSPCDataProviderInterface()?.InsertSPCResultcode(selgroupnr.Value);

                if (spcresultcode != null)
                {
                    ResultcodeWithPicture resultcodewithpicture = new ResultcodeWithPicture(spcresultcode);
                    AvailableSPCModelCollections.AvailableResultcodesWithPicture.Add(resultcodewithpicture);
                }
            }
        }

        private Action<object> DeleteResultcodeFromGroup()
        {
            return (x) =>
            {
                // The parameter is used only to find the owning window for the message boxes; a
                // parameter that is not a DependencyObject makes the command do nothing.
                DependencyObject o = x as DependencyObject;
                if (o != null)
                {
                    Window win = Window.GetWindow(o);

                    ResultcodeWithPicture selresultcode = AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedResultcode;

                    if (selresultcode == null)
                    {
                        // With no code selected, shows the 'nothing selected' message with the
                        // Delete text formatted into it, and stops.
                        Utils.MessageBoxImpl.MessageBoxShow(win,String.Format(Resources.ViewResultcodeGroupEditor_NoResultcodeSelected_Text, Resources.ViewResultcodeGroupEditor_Delete),
                            Resources.ViewResultcodeGroupEditor_NoResultcodeSelected_Title, MessageBoxButton.OK);

                        return;
                    }

                    // Asks for confirmation with No as the default button; only an explicit Yes
                    // deletes.
                    if (Utils.MessageBoxImpl.MessageBoxShow(win, string.Format(Resources.ResultCodeCommands_DeleteResultCode_Dialog,selresultcode.SPCResultcode.CodeName),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No,false) == MessageBoxResult.Yes)
                    {
                        // Removes the data object through the provider, then the wrapper from the
                        // list, then its picture file. If the provider is null, the code still
                        // leaves the list and its picture is still deleted.
                        SPCModel.GetSPCDataProviderInterface()?.DeleteObject(selresultcode.SPCResultcode);
                        AvailableSPCModelCollections.AvailableResultcodesWithPicture.Remove(selresultcode);
                        selresultcode.DelImage();
                    }

                }
            };
        }

        private Action<object> GetResultcodePicture()
        {
            return (x) =>
            {
                // Lets the user pick an image file for this code and stores it under the code's
                // picture name. The code is then selected whether or not a file was chosen.
                ResultcodeWithPicture resultcodewithpicture = x as ResultcodeWithPicture;

                if (resultcodewithpicture != null)
                {
                    resultcodewithpicture.GetImage();
                    AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedResultcode = resultcodewithpicture;
                }
            };
        }

        private Action<object> DelResultcodePicture()
        {
            return (x) =>
            {
                ResultcodeWithPicture resultcodewithpicture = x as ResultcodeWithPicture;

                // Selects the given code, or clears the selection when the parameter is not a
                // ResultcodeWithPicture, and then deletes the picture if there is a code.
                AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedResultcode = resultcodewithpicture;

                resultcodewithpicture?.DelImage();
            };
        }

        private Action<object> EditAutoGradeScript()
        {
            return (x) =>
            {
            };
        }

        private Action<object> ExecuteAutoGradeScript()
        {
            return (x) =>
            {
            };
        }

        private Action<object> SelectResultcode()
        {
            // Keyboard handler that is ignored in edit mode. ResultcodeServices turns the event
            // into a code number, with null meaning no mapping. The first visible code with that
            // CodeNr becomes selected, and both the found and not-found outcomes are traced.
            return (x) =>
            {
                if (AvailableSPCModelCollections.ResultcodeGroupEditorSettings.EditMode)
                {
                    return;
                }

                var args = x as KeyEventArgs;

                byte? codenr = ResultcodeServices.KeyboardKeyUpToResultcodeNr(args);

                if (codenr != null)
                {
                    // Matches on CodeNr. SelectResultcodeFromCodeNr in the settings class matches
                    // on Index instead.
                    ResultcodeWithPicture rwp = AvailableSPCModelCollections.AvailableResultcodesWithPicture.FirstOrDefault(r => (r.SPCResultcode.CodeNr == codenr.Value));

                    if (rwp != null)
                    {
                        AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedResultcode = rwp;

                        Trace.WriteLine(String.Format("Result code nr {0} selected with result code name: '{1}'.", codenr, rwp.SPCResultcode.CodeName));
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("Result code nr {0} not available.", codenr));
                    }
                }
            };
        }

        private Action<object> PreviewLeftMouseButton()
        {
            // Works only in edit mode: records where the left button went down and arms the drag
            // flag for MouseMove.
            return (x) =>
            {
                if (!AvailableSPCModelCollections.ResultcodeGroupEditorSettings.EditMode)
                {
                    return;
                }

                MouseButtonEventArgs mouseButtonEventArgs = x as MouseButtonEventArgs;

                if (mouseButtonEventArgs != null)
                {
                    _startPoint = mouseButtonEventArgs.GetPosition(null);

                    _draggingcode = true;

                }
            };
        }

        private Action<object> MouseMove()
        {
            return (x) =>
            {
                if (!AvailableSPCModelCollections.ResultcodeGroupEditorSettings.EditMode)
                {
                    return;
                }

                if (_draggingcode)
                {
                    var mouseEventArgs = x as MouseEventArgs;

                    if (mouseEventArgs != null)
                    {
                        Point mousePos = mouseEventArgs.GetPosition(null);

                        // Start minus current, so the signs are reversed, but only the absolute
                        // values are tested below.
                        Vector difference = _startPoint - mousePos;

                        // A drag only starts once the pointer has moved beyond the system drag
                        // threshold on either axis, e.g. more than 4 pixels right or 4 down with a
                        // 4 pixel threshold.
                        if (mouseEventArgs.LeftButton == MouseButtonState.Pressed &&
                            (Math.Abs(difference.X) > SystemParameters.MinimumHorizontalDragDistance ||
                            Math.Abs(difference.Y) > SystemParameters.MinimumVerticalDragDistance))
                        {
                            // The control that raised the event becomes the drag source. The
                            // payload is whatever SelectedResultcode holds at this moment, not
                            // necessarily the item under the pointer.
                            DependencyObject ctrl = mouseEventArgs.Source as DependencyObject;

                            ResultcodeWithPicture selectedresultcode = AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedResultcode;

                            if (ctrl != null && selectedresultcode != null)
                            {
                                ResultcodeWithPicture srcwp = AvailableSPCModelCollections.ResultcodeGroupEditorSettings.SelectedResultcode;

                                if (srcwp != null)
                                {
                                    DataObject dragData = new DataObject(const_drag_item, srcwp);
                                    // DoDragDrop blocks until the drop completes or is cancelled,
                                    // and only the Move effect is offered.
                                    DragDrop.DoDragDrop(ctrl, dragData, DragDropEffects.Move);
                                }
                            }
                        }
                    }
                }
            };
        }

        private Action<object> DragEnterResultcodes()
        {
            // DragEnter handler, in edit mode only. It refuses the drop by setting Effects to None
            // when the data carries no drag_item entry; otherwise Effects is left as WPF set it.
            return (x) =>
            {
                if (!AvailableSPCModelCollections.ResultcodeGroupEditorSettings.EditMode)
                {
                    return;
                }

                DragEventArgs e = x as DragEventArgs;

                if (e != null)
                {
                    //Not the data we're after? Then don't allow drop either.
                    if (!e.Data.GetDataPresent(const_drag_item))
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
            };
        }

        private Action<object> DropResultcode()
        {
            // Drop handler that swaps the code numbers and pictures of the dragged code and the
            // code under the drop point.
            return (x) =>
            {
                // The finally block clears the drag flag on every exit path, including the
                // edit-mode return, the other early returns and exceptions.
                try
                {
                    if (!AvailableSPCModelCollections.ResultcodeGroupEditorSettings.EditMode)
                    {
                        return;
                    }

                    DragEventArgs e = x as DragEventArgs;

                    if (e == null)
                    {
                        return;
                    }

                    ItemsControl itemscontrol = e.Source as ItemsControl;

                    if (itemscontrol == null)
                    {
                        return;
                    }

                    // The drop position is taken relative to the ItemsControl so that the item
                    // under it can be looked up.
                    Point p = e.GetPosition(itemscontrol);

                    // Dropping on empty space, or on an item that is not a ResultcodeWithPicture,
                    // gives null and ends the drop.
                    ResultcodeWithPicture dstwp = itemscontrol.GetObjectAtPoint<ListBoxItem>(p) as ResultcodeWithPicture;

                    if (dstwp == null)
                    {
                        return;
                    }

                    if (e.Data.GetDataPresent(const_drag_item))
                    {
                        ResultcodeWithPicture srcwp = e.Data.GetData(const_drag_item) as ResultcodeWithPicture;

                        if (srcwp == null)
                        {
                            return;
                        }

                        // Both numbers are read before either object is changed, because each is
                        // written into the other object below.
                        byte srccodenr = srcwp.SPCResultcode.CodeNr;
                        byte dstcodenr = dstwp.SPCResultcode.CodeNr;

                        if (srccodenr == dstcodenr)
                        {
                            return;//NOting to exchange
                        }

                        Trace.WriteLine(String.Format("For result code group {0}, exchanged result code with number {1} and name '{2}', with result code with number {3} and name '{4}'",
                            srcwp.SPCResultcode.GroupNr,
                            srccodenr,
                            srcwp.SPCResultcode.CodeName,
                            dstcodenr,
                            dstwp.SPCResultcode.CodeName));

                        // The picture files are exchanged through ResultcodeServices before the
                        // numbers are swapped, and each object then reloads its image under its
                        // new number. For example, dragging code 3 onto code 7 leaves the dragged
                        // object with CodeNr 7 and the target with CodeNr 3.
                        ResultcodeServices.ExchangeResultcodePictures(srcwp.SPCResultcode.GroupNr,srccodenr,dstwp.SPCResultcode.GroupNr,dstcodenr);

                        //Crosswise load pictures

                        dstwp.SPCResultcode.CodeNr = srccodenr;
                        // Refreshes the bound shortcut texts, then reloads the picture found for
                        // the new number.
                        dstwp.RefreshKeyboardStrings();
                        dstwp.LoadImage();

                        srcwp.SPCResultcode.CodeNr = dstcodenr;
                        srcwp.RefreshKeyboardStrings();
                        srcwp.LoadImage();
                    }
                }
                finally
                {
                    _draggingcode = false;
                }
            };
        }
    }
}
