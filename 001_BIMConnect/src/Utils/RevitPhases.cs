/*
 * Copies phase and comment values from an exchange member onto a Revit element, resolving the
 * phase by name through a lazily built static name-to-phase cache. ImportParameters gets the
 * document from the running application and looks up the member's phase name. It writes that
 * phase's id to the element's phase-created parameter, then writes the member's note text to its
 * comments parameter. The cache is filled on the first lookup and stays fixed until Clear is
 * called.
 */
using System.Collections.Generic;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RVT = Autodesk.Revit.DB;
using Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    public static class RevitPhases
    {
        public static void Clear()
        {
            _map.Clear();
            _initialized = false;
        }
        static bool _initialized = false;
        static Dictionary<string, Element> _map = new Dictionary<string, Element>();
        private static void InitializeMap(Document doc)
        {
            if (!_initialized)
            {
                var phases = Autodesk.FamilyMapping.Utils.Utilities.GetElementsFromModel<Phase>(doc);
                foreach (var phase in phases)
                {
                    // When several phases share a name, the first one enumerated wins and later
                    // duplicates are ignored.
                    if (!_map.ContainsKey(phase.Name))
                    {
                        _map.Add(phase.Name, phase);
                    }
                }
                _initialized = true;
            }
        }
        private static Phase GetPhaseByName(Document doc, string name)
        {
            if (!_initialized)
            {
                InitializeMap(doc);
            }

            // A null document or an empty name yields no phase, even though the map may already
            // have been built.
            if (doc == null || string.IsNullOrEmpty(name))
                return null;

            if (_map.ContainsKey(name))
            {
                return _map[name] as Phase;
            }
            return null;
        }
        public static void ImportParameters(Element element, IGREXObject grexObject, UIApplication app)
        {
            // Only members carry a phase and a note, so any other exchange object is ignored.
            if (element == null || grexObject == null || !(grexObject is IGREXMember) || app == null)
                return;

            var doc = RevitLinkUtils.getActiveDocument(app);
            var grexMember = (IGREXMember)grexObject;

            Parameter parameter = element.get_Parameter(BuiltInParameter.PHASE_CREATED);
            Element el = GetPhaseByName(doc, grexMember.Phase);
            // An unknown phase name leaves the phase-created parameter unchanged, and the comment
            // is still written.
            if (el != null)
            {
                ParameterUtils.SetParameterValue(ref parameter, el.Id);
            }

            parameter = element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
            ParameterUtils.SetParameterValue(ref parameter, grexMember.PostIt);
        }
    }
}
