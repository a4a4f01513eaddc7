using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Common base of all image processing commands: the settings of one program step with change
    /// notification. Running, saving, loading and cloning a command is done by the command service
    /// registered under the command's type name, so a command class holds data only. Commands are
    /// created by type name in this namespace when a program is loaded.
    /// </summary>
    public class BaseImageProcessingCommand : SimpleINotifyPropertyChangedImplementation
    {
    }
}
