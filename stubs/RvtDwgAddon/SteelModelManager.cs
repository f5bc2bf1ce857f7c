// Stand-in for the host's steel add-on model manager (RvtDwgAddon, Autodesk.Revit.DB.Steel): it keeps the
// callback through which the steel modeler reports its background tasks.
namespace Autodesk.Revit.DB.Steel
{
    public interface IModelCallback
    {
        bool IsAnyTaskInProgress(Document doc);
    }

    public class SteelModelManager
    {
        private static readonly SteelModelManager _instance = new SteelModelManager();
        private IModelCallback _modelCallback;

        /// <summary>
        /// The manager starts with the add-on, which loads its settings library (the add-in reads the add-on's
        /// settings, e.g. its data folder, from the loaded library).
        /// </summary>
        private SteelModelManager()
        {
            System.Reflection.Assembly.Load("ASSettings");
        }

        public static SteelModelManager GetInstance() => _instance;

        /// <summary>The same manager, for the add-on's own use.</summary>
        internal static SteelModelManager Instance => _instance;

        /// <summary>Null until the steel modeler registers its callback.</summary>
        public IModelCallback GetModelCallback() => _modelCallback;

        public void SetModelCallback(IModelCallback modelCallback) => _modelCallback = modelCallback;

        /// <summary>
        /// Runs the steel modeler's pending tasks for the document. The stand-in's modeler does its
        /// work at once, so no task is ever pending and there is nothing to run.
        /// </summary>
        internal void ExecuteAllTasks(Document doc, bool waitForCompletion)
        {
        }
    }
}
