// Stand-in for the steel modeler's construction types (Autodesk.AdvanceSteel.ConstructionTypes): the bases of
// steel parts, their features and holes. A plain stand-in: the objects keep what they are given.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;

namespace Autodesk.AdvanceSteel.ConstructionTypes
{
    /// <summary>
    /// A steel object with a role (the project keeps its transfer id there).
    /// </summary>
    public abstract class ConstructionElement : FilerObject
    {
        public string Role { get; set; } = string.Empty;
    }

    /// <summary>
    /// A steel part: it has coating, assembly and note texts and owns its features.
    /// </summary>
    public abstract class AtomicElement : ConstructionElement
    {
        public enum eAssemblyLocation
        {
            kFactory,
            kSite,
            kFirstAssembly,
            kSecondAssembly
        }

        private readonly List<FeatureObject> features = new List<FeatureObject>();

        public string Coating { get; set; } = string.Empty;

        public string Assembly { get; set; } = string.Empty;

        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Makes the feature one of this part's and writes it to the database.
        /// </summary>
        public void AddFeature(FeatureObject feature)
        {
            if (!features.Contains(feature))
            {
                features.Add(feature);
            }
            feature.Owner = this;
            feature.EnsureInDb();
            feature.OnAttached();
        }

        /// <summary>
        /// Ids of the features in the database, in the order they were added; with
        /// includeDriven false, features driven by another object's rule are left out.
        /// </summary>
        public ObjectId[] GetFeatures(bool includeDriven)
        {
            return features.Where(f => f.IsInDatabase && (includeDriven || f.GetIndependentDriver() == null))
                .Select(f => f.ObjectIdValue).ToArray();
        }

        internal override void OnDeletingFromDb()
        {
            foreach (FeatureObject feature in features.ToList())
            {
                feature.DelFromDb();
            }
        }
    }

    /// <summary>
    /// A feature (cut, notch, shortening, hole) of a steel part.
    /// </summary>
    public abstract class FeatureObject : ConstructionElement
    {
        internal AtomicElement Owner { get; set; }

        public AtomicElement GetOwner() => Owner;

        /// <summary>
        /// Called when the feature has been added to its owner.
        /// </summary>
        internal virtual void OnAttached()
        {
        }
    }

    /// <summary>
    /// A steel object driven by a rule (a joint).
    /// </summary>
    public abstract class PassiveConstructionObject : ConstructionElement
    {
        /// <summary>
        /// Runs the object's rule again.
        /// </summary>
        public abstract void Update();
    }
}
