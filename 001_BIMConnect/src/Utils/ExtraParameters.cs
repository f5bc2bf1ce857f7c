/*
 * Copies the creation phase and the comment from an exchange member object onto a Revit element.
 * Null inputs and objects that are not members leave the element unchanged.
 */
using Autodesk.Revit.DB;
using BIMConnect.Utils;
using Autodesk.Revit.UI;
using Autodesk.FamilyMapping.Utils;

namespace BIMConnect.Utils
{
    public static class ExtraParameters
    {
        public static void ImportParameters(Element element, ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject, UIApplication app)
        {
            if (element == null || grexObject == null)
                return;

            if(grexObject is ADVANCEEXCHANGEMODELLib16.IGREXMember)
            {
                ADVANCEEXCHANGEMODELLib16.IGREXMember gxMember = (ADVANCEEXCHANGEMODELLib16.IGREXMember)grexObject;

                // phase
                Parameter p = element.get_Parameter(BuiltInParameter.PHASE_CREATED);
                // The model phase is matched to the member's Phase text by exact name; if no name
                // matches, phase stays null and the created-phase parameter is not set.
                Element phase = Utilities.GetElementsFromModel<Phase>(app).Find(x => x.Name == gxMember.Phase);
                if (phase != null)
                {
                    ParameterUtils.SetParameterValue(ref p, phase.Id);
                }

                // comment
                p = element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                // The comment is written whether or not a phase was found.
                ParameterUtils.SetParameterValue(ref p, gxMember.PostIt);
            }
        }
    }
}
