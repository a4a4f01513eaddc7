using System.Collections.Generic;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Keeps the teached shape models by name, so a linked ShapeModel command can take the model
    /// teached under its Name. The shape model service is injected by the image processing
    /// service before any program is loaded.
    /// </summary>
    public sealed partial class ShapeModelDictionarySingleton
    {
        private static readonly ShapeModelDictionarySingleton _instance = new ShapeModelDictionarySingleton();
        private readonly Dictionary<string, ShapeModel> _shapeModels = new Dictionary<string, ShapeModel>();

        private ShapeModelDictionarySingleton() { }

        public static ShapeModelDictionarySingleton Instance => _instance;

        public IShapeModelService ShapeModelServiceInstance { get; set; }

        /// <summary>The name of the model last saved; emptied by EmptyShapeModelValues.</summary>
        public string SelectedName { get; private set; }

        /// <summary>
        /// Stores a copy of the command's teached model under its Name; a command without a name or
        /// without a teached model is not stored.
        /// </summary>
        public void SaveShapeModelToDictionary(ShapeModel shapeModel)
        {
            if (string.IsNullOrEmpty(shapeModel?.Name) || shapeModel.TeachedShapeModel == null)
                return;

            var copy = new ShapeModel { Name = shapeModel.Name };
            copy.CopyTeachParametersFrom(shapeModel);
            _shapeModels[shapeModel.Name] = copy;
            SelectedName = shapeModel.Name;
        }

        /// <summary>The model stored under the name, or null.</summary>
        public ShapeModel SelectedShapemodel(string name)
        {
            return name != null && _shapeModels.TryGetValue(name, out var model) ? model : null;
        }

        public void ClearDictionary()
        {
            _shapeModels.Clear();
        }

        /// <summary>With resetSelection, forgets which model was selected last.</summary>
        public void EmptyShapeModelValues(bool resetSelection)
        {
            if (resetSelection)
                SelectedName = null;
        }
    }
}
