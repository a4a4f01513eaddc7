using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// This is a serializable object.
    /// </summary>
    public class ImageProcessingProgram : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// List that holds all the image processing commands.
        /// </summary>
        private List<BaseImageProcessingCommand> _imageProcessingCommandList;

        #region Properties
        /// <summary>
        /// Observable collection of remember region image processing commands that is used in setup, autorun and maxpattern image processing wizard.
        /// </summary>
        public static AsyncObservableCollection<RememberNewCurrentRegionImageProcessingCommand> RememberRegionCommands { get; } = new AsyncObservableCollection<RememberNewCurrentRegionImageProcessingCommand>();
        /// <summary>
        /// List that holds all the image processing commands. This is a serialzable property.
        /// </summary>
        public List<BaseImageProcessingCommand> ImageProcessingCommandList
        {
            // May be null when the list was never assigned.
            get
            {
                return _imageProcessingCommandList;
            }

            set
            {
                // Compares references only, so changing items inside the same list raises no
                // notification.
                if (_imageProcessingCommandList != value)
                {
                    _imageProcessingCommandList = value;
                    OnPropertyChanged("ImageProcessingCommandList");
                }
            }
        }
        #endregion

        #region Routines
        #region Remember region image processing commands
        /// <summary>
        /// Method to add rememeber region image processing commands to the ObserbableCollection.
        /// </summary>
        /// <param name="command">RememberNewCurrentRegionImageProcessingCommand image processing command.</param>
        internal static void AddRememberRegionCommand(RememberNewCurrentRegionImageProcessingCommand command)
        {
            //Is this guid already in the list of commands?
            if (RememberRegionCommands.FirstOrDefault(r => r.Guid == command.Guid) == null)
            {
                //No add this one.
                RememberRegionCommands.Add(command);
            }
        }
        /// <summary>
        /// Method to remove rememeber region image processing commands from the ObserbableCollection.
        /// </summary>
        /// <param name="command">RememberNewCurrentRegionImageProcessingCommand image processing command.</param>
        internal static void RemoveRememberRegionCommand(RememberNewCurrentRegionImageProcessingCommand command)
        {
            // Removal uses the collection's equality, which for this class is reference equality
            // unless it is overridden elsewhere.
            RememberRegionCommands.Remove(command);
        }
        /// <summary>
        /// Method used to check if the new list with image processing commands has the same remember region image processing commands as the one
        /// that is already active.
        /// </summary>
        /// <param name="imageProcessingCommands">New list with image processing commands.</param>
        internal static void UpdateRememberedRegionCommandsList(List<BaseImageProcessingCommand> imageProcessingCommands)
        {
            //Is the list filled?
            if (imageProcessingCommands?.Count>0)
            {
                //Get all the remember region commands from the list.
                var rememberedRegionCommands = imageProcessingCommands.OfType<RememberNewCurrentRegionImageProcessingCommand>();

                // OfType never returns null, so this check always passes.
                if (rememberedRegionCommands != null)
                {
                    // When the new list holds no remember commands, the shared collection is left
                    // untouched, not emptied.
                    if (rememberedRegionCommands.Count() > 0)
                    {
                        //Get all the Guids of the new remember region commands.
                        var newguidquery = rememberedRegionCommands.Select((rem) => rem.Guid);

                        //Remove the ones that are in the collection but no longer in the new list.
                        foreach (var delguid in RememberRegionCommands.Where((rem) => newguidquery.Contains(rem.Guid) == false).Select((rem) => rem.Guid).ToList())
                        {
                            RememberNewCurrentRegionImageProcessingCommand delCmd = RememberRegionCommands.FirstOrDefault(r => r.Guid == delguid);

                            if (delCmd != null)
                            {
                                RemoveRememberRegionCommand(delCmd);
                            }
                        }

                        //Add the new ones that ar not already in the collection.
                        foreach (var newguid in newguidquery.ToList())
                        {

                            // Only commands whose Guid is new are added, so existing instances in
                            // the collection stay as they are.
                            if (RememberRegionCommands.FirstOrDefault(r => r.Guid == newguid) == null)
                            {
                                AddRememberRegionCommand(rememberedRegionCommands.FirstOrDefault(r => r.Guid == newguid));
                            }

                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
