/*
 * Backs a window for editing the items of one SPC field. Choosing a field loads its items from the
 * data provider into picture-carrying wrappers and selects the last one. Commands add and delete
 * items, step to the previous or next field, and open tester filters for an item. Other commands
 * attach an item picture, scaled down and saved in the field-item images folder, or remove it. The
 * data provider, its settings and the application directories are fetched from SPCModel on each
 * use, and unloading clears the item list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel.Services;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels;

public sealed class ViewModelFieldItems : ViewModelBase
{
    private ISPCFields _selectedSpcField;
    private FieldItemWithPicture _selectedFieldItem;
    private ObservableCollection<FieldItemWithPicture> _spcFieldItems;
    public UIElement View { get; set; }

    /// <summary>
    /// The setter always notifies and reloads the items, even when the same field is assigned
    /// again.
    /// </summary>
    public ISPCFields SelectedSPCField
    {
        get => _selectedSpcField;
        set
        {
            _selectedSpcField = value;
            OnPropertyChanged(nameof(SelectedSPCField));
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged("ShowInputMaskColumn");
            PrepareSPCFieldItems();
        }
    }
    /// <summary>
    /// True only for a field whose control number is below 4 and which has an input mask: control 1
    /// with a mask gives true, while control 5 or a missing field gives false.
    /// </summary>
    public bool ShowInputMaskColumn
    {
        get
        {
            int? fieldControl = (int?)SelectedSPCField?.FieldControl;
            int val = 4;
            if (fieldControl < val && fieldControl != null)
            {
                if (SelectedSPCField?.InputMask != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Items are compared by FieldNr and ItemNr, so a different wrapper for the same item neither
    /// replaces the selection nor notifies.
    /// </summary>
    public FieldItemWithPicture SelectedFieldItem
    {
        get => _selectedFieldItem;
        set
        {
            if (_selectedFieldItem == null && value == null) return;
            if (value == null || _selectedFieldItem == null)
            {
                _selectedFieldItem = value;
                OnPropertyChanged(nameof(SelectedFieldItem));
                return;
            }
            if (_selectedFieldItem.SPCFieldItem.FieldNr != value.SPCFieldItem.FieldNr || _selectedFieldItem.SPCFieldItem.ItemNr != value.SPCFieldItem.ItemNr)
            {
                _selectedFieldItem = value;
                OnPropertyChanged(nameof(SelectedFieldItem));
            }
        }
    }

    /// <summary>
    /// Reads and writes the static SPCFieldCollection list, so setting it replaces the list for
    /// every other user of that collection.
    /// </summary>
    public ObservableCollection<ISPCFields> AvailableFields
    {
        get => SPCFieldCollection.AvailableFields;
        set
        {
            SPCFieldCollection.AvailableFields = value;
            OnPropertyChanged("AvailableFields");
        }
    }
    public ObservableCollection<FieldItemWithPicture> SPCFieldItems
    {
        get => _spcFieldItems;
        set
        {
            _spcFieldItems = value;
            OnPropertyChanged(nameof(SPCFieldItems));
        }
    }
    /// <summary>
    /// Example: a field named "Color" gives the title resource followed by 'Color' in quotes; with
    /// no field, the quotes are empty.
    /// </summary>
    public string WindowTitle => $"{Resources.ViewWindowFieldItems_Title} '{SelectedSPCField?.Name}'";
    /// <summary>
    /// Tester selection is offered only when filtering by tester is on and the user ranks above
    /// Operator.
    /// </summary>
    public Visibility ShowTesterSelectionButton =>
        SPCModel.GetSPCDataProviderSettings() is { FilterOnTester: true } spcDataProviderSettings
        && (spcDataProviderSettings.CurrentUser?.OperatorLevel > EnOperatorLevel.Operator)
            ? Visibility.Visible
            : Visibility.Collapsed;


    public ICommand InsertFieldItemCommand { get; private set; }
    public ICommand DeleteFieldItemCommand { get; private set; }
    public ICommand FilterFieldItemCommand { get; private set; }
    public ICommand SelectPreviousFieldCommand { get; private set; }
    public ICommand SelectNextFieldCommand { get; private set; }
    public ICommand SelectPictureCommand { get; private set; }
    public ICommand DeletePictureCommand { get; private set; }
    public ICommand UnloadedCommand { get; private set; }
    
    public ViewModelFieldItems()
    {
        InitCommands();
    }

    /// <summary>
    /// Each command is registered under "ViewModelFieldItems." plus its method name. The picture
    /// commands are DelegateCommands that receive the item as their parameter, while the rest take
    /// no parameter.
    /// </summary>
    public override void InitCommands()
    {
        const string fileclass = "ViewModelFieldItems";
        InsertFieldItemCommand = new RelayCommand(() => AddFieldItem(), fileclass + ".AddFieldItem");
        DeleteFieldItemCommand = new RelayCommand(() => DeleteSelectedFieldItem(), fileclass + ".DeleteSelectedFieldItem");
        FilterFieldItemCommand = new RelayCommand(() => FilterTesterForSelectedFieldItem(), fileclass + ".FilterTesterForSelectedFieldItem");
        SelectPreviousFieldCommand = new RelayCommand(() => PreviousField(), fileclass + ".PreviousField");
        SelectNextFieldCommand = new RelayCommand(() => NextField(), fileclass + ".NextField");
        // SelectFieldItemPicture() runs here only to build the action; the file dialog opens when
        // the command executes.
        SelectPictureCommand = new DelegateCommand(SelectFieldItemPicture(), fileclass + ".SelectFieldItemPicture");
        DeletePictureCommand = new DelegateCommand(DeleteFieldItemPicture(), fileclass + ".DeleteFieldItemPicture");
        UnloadedCommand = new RelayCommand(() => Unload(), fileclass + ".Unload");
    }

    public void SetSelectedSPCField(ISPCFields selectedspcfield)
    {
        SelectedSPCField = selectedspcfield;
    }
    /// <summary>
    /// Does nothing when the data provider or its settings are missing. With tester filtering,
    /// Operators and below use the two-argument query, while higher users pass false as a third
    /// argument.
    /// </summary>
    private void PrepareSPCFieldItems()
    {
        var spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();
        var spcDataProviderSettings = SPCModel.GetSPCDataProviderSettings();
        var tester = SPCModel.GetTester();
        if (spcDataProviderInterface == null || spcDataProviderSettings == null) return;
        var user = spcDataProviderSettings.CurrentUser;
        // With no field selected, the item list and selection stay as they were.
        if (SelectedSPCField != null)
        {
            IList<ISPCFieldItems> spcfielditems = null;
            // With tester filtering and a known user, the tester's serial number is passed, with
            // true as the third argument for Operator level and below and false above. Without
            // filtering, no serial and false are passed.
            if (spcDataProviderSettings.FilterOnTester && user != null)
            {
                if (user.OperatorLevel <= EnOperatorLevel.Operator) spcfielditems = spcDataProviderInterface.GetSPCFieldItemsForSPCField(SelectedSPCField.FieldNr, SPCModel.GetTester()?.SerialNumber, true);
                else  spcfielditems = spcDataProviderInterface.GetSPCFieldItemsForSPCField(SelectedSPCField.FieldNr, SPCModel.GetTester()?.SerialNumber, false);
            } else spcfielditems = spcDataProviderInterface.GetSPCFieldItemsForSPCField(SelectedSPCField.FieldNr, null, false);
            // A new collection replaces the old one, so a null query result leaves an empty list
            // with no selection.
            SPCFieldItems = new ObservableCollection<FieldItemWithPicture>();
            if (spcfielditems == null)
            {
                SelectedFieldItem = null;
                return;
            }
            foreach (var spcfielditem in spcfielditems)
            {
                SPCFieldItems.Add(new FieldItemWithPicture(spcfielditem));
            }
            SelectedFieldItem = Utils45.SelectLast(SPCFieldItems) as FieldItemWithPicture;
        }
    }
    public void PreviousField()
    {
        // The result is cast with as, so anything that is not an ISPCFields clears the field; any
        // assignment reloads the items.
        SelectedSPCField = Utils45.SelectPrevious(AvailableFields) as ISPCFields;
    }

    private void NextField()
    {
        SelectedSPCField = Utils45.SelectNext(AvailableFields) as ISPCFields;
    }

    private void AddFieldItem()
    {
        var spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();
        var spcDataProviderSettings = SPCModel.GetSPCDataProviderSettings();
        if (spcDataProviderInterface != null && SelectedSPCField != null)
        {
            // The item is created in the data provider first, so the appended wrapper reflects a
            // stored item.
            var insertSPCFieldItem = spcDataProviderInterface.InsertSPCFieldItem(SelectedSPCField.FieldNr);
            var fieldItemWithPicture = new FieldItemWithPicture(insertSPCFieldItem);
            SPCFieldItems.Add(fieldItemWithPicture);
            SelectedFieldItem = fieldItemWithPicture;
        }
    }
    private void DeleteSelectedFieldItem()
    {
        var spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();
        if (SelectedFieldItem != null && spcDataProviderInterface!=null )
        {
            // Deletion runs in order: the stored item, its image file, the list entry, and then
            // repair of the selection.
            spcDataProviderInterface.DeleteObject(SelectedFieldItem.SPCFieldItem);
            FieldItemUtilities.DeleteFieldItemImage(SelectedFieldItem.SPCFieldItem);
            SPCFieldItems.Remove(SelectedFieldItem);
            Utils45.EnsureValidSelection(SPCFieldItems);
        }
    }

    private Action<object> SelectFieldItemPicture()
    {
        return _ =>
        {
            var applicationdirectories = SPCModel.GetApplicationDirectories();
            // The command parameter must be the item wrapper; otherwise, or without application
            // directories, nothing happens.
            if (_ is not FieldItemWithPicture fieldItemWithPicture || applicationdirectories == null)
                return;
            var file = UtilsImageConversion.GetImageDialog(applicationdirectories.PictureDir, "*.png");
            // An empty path from the dialog means it was cancelled, so the existing picture is
            // kept.
            if (!string.IsNullOrEmpty(file))
            {
                // The old image is removed first because the new file name may differ from it by
                // extension.
                if (fieldItemWithPicture.Image != null)
                    FieldItemUtilities.DeleteFieldItemImage(fieldItemWithPicture.SPCFieldItem);
                var extension = Path.GetExtension(file);
                // Substring(1) drops the leading dot, so ".png" becomes "png" in the saved file
                // name.
                var saveFile = Path.Combine(applicationdirectories.FieldItemImagesDir, FieldItemUtilities.GetFieldImagePicture(fieldItemWithPicture.SPCFieldItem.FieldNr, fieldItemWithPicture.SPCFieldItem.ItemNr, extension.Substring(1)));
                using (Image image = new Bitmap(file))
                {
                    if (image.Width >= image.Height)
                    {
                        // Wide images are fitted to width 150 using an integer scale: 600x400
                        // gives scale 4 and 150x100, while 1000x300 gives scale 6 and 150x50.
                        // Images under 150 wide keep scale 1, so 120x80 becomes 150x80.
                        int scale = Math.Max(1, image.Width / 150);
                        Bitmap bmp = UtilsBitmaps.ResizeImage(image, 150, image.Height / scale, false);
                        bmp.Save(saveFile);
                        bmp.Dispose();
                    }
                    else
                    {
                        // Tall images are fitted to height 100: 300x500 gives scale 5 and 60x100.
                        int scale = Math.Max(1, image.Height / 100);
                        Bitmap bmp = UtilsBitmaps.ResizeImage(image, image.Width / scale, 100, false);
                        bmp.Save(saveFile);
                        bmp.Dispose();
                    }
                }
                // Reloads the wrapper's image so the view shows the new picture.
                fieldItemWithPicture.LoadImage();
            }
        };
    }
    private Action<object> DeleteFieldItemPicture()
    {
        return _ =>
        {
            // Deletes the image of the item passed as parameter, then reloads the image of the
            // selected item.
            FieldItemUtilities.DeleteFieldItemImage((_ as FieldItemWithPicture).SPCFieldItem);
            SelectedFieldItem.LoadImage();
        };
    }


    private void FilterTesterForSelectedFieldItem()
    {
        if (SelectedFieldItem != null)
            SelectFiltersForSPC.ShowTesterSelection(SelectedFieldItem.SPCFieldItem);
    }
    private void Unload()
    {
        // The null-conditional covers a window closed before any field was loaded.
        SPCFieldItems?.Clear();
    }
}
