// Stand-in for the CAD host's space offset rules manager API, not the host itself: the base classes
// a standard and its rules derive from, the rule sets the host reads, and the classification tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;

namespace Autodesk.Aec.SpaceOffsetRulesManager
{
    /// <summary>
    /// A space offset standard as the host loads it. The host calls the public members; the
    /// standard fills its three rule sets and its tables in the protected ones.
    /// </summary>
    public abstract class AecSpaceOffsetStandard
    {
        private readonly AecSpaceOffsetRuleSet netRules = new AecSpaceOffsetRuleSet();
        private readonly AecSpaceOffsetRuleSet usableRules = new AecSpaceOffsetRuleSet();
        private readonly AecSpaceOffsetRuleSet grossRules = new AecSpaceOffsetRuleSet();

        public string Name { get; private set; }

        protected void SetName(string name)
        {
            Name = name;
        }

        public AecSpaceOffsetRuleSet NetRules()
        {
            return netRules;
        }

        public AecSpaceOffsetRuleSet UsableRules()
        {
            return usableRules;
        }

        public AecSpaceOffsetRuleSet GrossRules()
        {
            return grossRules;
        }

        public void SetUpRules()
        {
            InitRules();
        }

        public void SetUpDatabase(Database database, bool isCurrent)
        {
            InitDatabase(database, isCurrent);
        }

        public bool OwnsStyle(ObjectId idStyle)
        {
            return IsStandardStyle(idStyle);
        }

        protected abstract void InitRules();

        protected abstract void InitDatabase(Database database, bool isCurrent);

        protected abstract bool IsStandardStyle(ObjectId idStyle);

        public static double ConvertUnit(BuiltInUnit from, BuiltInUnit to, double value)
        {
            return DrawingSetupVariables.Convert(from, to, value);
        }
    }

    /// <summary>
    /// The rules of one area kind, kept in the order they were appended for the host to read.
    /// </summary>
    public class AecSpaceOffsetRuleSet
    {
        public AecSpaceRule SpaceRule { get; private set; }

        public List<AecSpaceVoidRule> SpaceVoidRules { get; } = new List<AecSpaceVoidRule>();

        public List<AecBoundingObjectRule> BoundingObjectRules { get; } = new List<AecBoundingObjectRule>();

        public List<AecBoundingAdjacencyRule> BoundingAdjacencyRules { get; } = new List<AecBoundingAdjacencyRule>();

        public List<AecBoundingOpeningRule> BoundingOpeningRules { get; } = new List<AecBoundingOpeningRule>();

        public void SetSpaceRule(AecSpaceRule rule)
        {
            SpaceRule = rule;
        }

        public void AppendSpaceVoidRule(AecSpaceVoidRule rule)
        {
            SpaceVoidRules.Add(rule);
        }

        public void AppendBoundingObjectRule(AecBoundingObjectRule rule)
        {
            BoundingObjectRules.Add(rule);
        }

        public void AppendBoundingAdjacencyRule(AecBoundingAdjacencyRule rule)
        {
            BoundingAdjacencyRules.Add(rule);
        }

        public void AppendBoundingOpeningRule(AecBoundingOpeningRule rule)
        {
            BoundingOpeningRules.Add(rule);
        }
    }

    /// <summary>
    /// A rule applies to the object types it registers; the host reads them.
    /// </summary>
    public abstract class AecSpaceOffsetRule
    {
        public List<Type> RegisteredTypes { get; } = new List<Type>();

        protected void RegisterType(Type type)
        {
            RegisteredTypes.Add(type);
        }
    }

    /// <summary>
    /// Registered in place of a type, it stands for every object type.
    /// </summary>
    public sealed class kAllTypes
    {
    }

    public abstract class AecSpaceRule : AecSpaceOffsetRule
    {
        public abstract AecSpaceRuleResult Apply(ObjectId idSpace);
    }

    public abstract class AecSpaceVoidRule : AecSpaceOffsetRule
    {
        public abstract AecSpaceOffsetVoidInfo Apply(ObjectId idSpace, Ring ring);
    }

    public abstract class AecBoundingObjectRule : AecSpaceOffsetRule
    {
        public abstract bool Apply(ObjectId idSpace, ObjectId idObject);
    }

    public abstract class AecBoundingAdjacencyRule : AecSpaceOffsetRule
    {
        public abstract AecSpaceOffsetInfo Apply(ObjectId idSpace, ObjectId idObject, ObjectId idAdjSpace);
    }

    public abstract class AecBoundingOpeningRule : AecSpaceOffsetRule
    {
        public abstract AecSpaceOffsetOpeningInfo Apply(ObjectId idSpace, ObjectId idAdjSpace, ObjectId idObject, ObjectId idOpening);
    }

    public enum AecSpaceRuleResult
    {
        kOk,
        kDiscard
    }

    /// <summary>
    /// Where a boundary lies in a bounding object between two spaces.
    /// </summary>
    public class AecSpaceOffsetInfo
    {
        public static readonly AecSpaceOffsetInfo kOffsetToAdjacent = new AecSpaceOffsetInfo(nameof(kOffsetToAdjacent));
        public static readonly AecSpaceOffsetInfo kOffsetToOpposite = new AecSpaceOffsetInfo(nameof(kOffsetToOpposite));
        public static readonly AecSpaceOffsetInfo kOffsetToCenter = new AecSpaceOffsetInfo(nameof(kOffsetToCenter));

        private readonly string name;

        private AecSpaceOffsetInfo(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public enum AecSpaceOffsetOpeningType
    {
        kToCenter
    }

    public class AecSpaceOffsetOpeningInfo
    {
        public AecSpaceOffsetOpeningInfo(AecSpaceOffsetOpeningType type)
        {
            Type = type;
        }

        public AecSpaceOffsetOpeningType Type { get; }
    }

    public enum AecSpaceOffsetVoidType
    {
        kRemove,
        kSeparateOuterRing
    }

    public class AecSpaceOffsetVoidInfo
    {
        public AecSpaceOffsetVoidInfo(AecSpaceOffsetVoidType type)
        {
            Type = type;
        }

        public AecSpaceOffsetVoidType Type { get; }
    }

    /// <summary>
    /// A standard's classification table in one drawing: a classification definition made from a
    /// resource set, and the names of the classifications that objects hold under it.
    /// </summary>
    public class AecSpaceOffsetClassification
    {
        private DictionaryRecordAlternateNameTranslator translator;

        public ObjectId ClassificationDefinitionID { get; private set; }

        /// <summary>
        /// Finds the drawing's definition called definitionName, or adds it with the set's shown
        /// names. Answers false when the assembly holds no resource set of that name.
        /// </summary>
        public bool Init(Database database
                       , Assembly assembly
                       , CultureInfo culture
                       , string baseName
                       , string definitionName
                       , string description
                       , ref DictionaryRecordAlternateNameTranslator translator
                       , bool isCurrent)
        {
            ResourceSet entries;
            try
            {
                entries = new ResourceManager(baseName, assembly).GetResourceSet(culture, true, true);
            }
            catch (MissingManifestResourceException)
            {
                return false;
            }
            if (translator == null)
            {
                translator = new DictionaryRecordAlternateNameTranslator(entries);
            }
            this.translator = translator;

            ClassificationDefinition definition = database.Objects.OfType<ClassificationDefinition>()
                                                          .FirstOrDefault(d => d.Name == definitionName);
            if (definition == null)
            {
                definition = new ClassificationDefinition { Name = definitionName, Description = description };
                foreach (System.Collections.DictionaryEntry entry in entries)
                {
                    definition.ClassificationNames.Add((string)entry.Value);
                }
                database.Add(definition);
            }
            ClassificationDefinitionID = definition.ObjectId;
            return true;
        }

        /// <summary>
        /// The entry name of the classification the object holds under this definition, or "".
        /// </summary>
        public string GetClassificationName(ObjectId id)
        {
            using (Transaction t = id.Database.TransactionManager.StartTransaction())
            {
                return t.GetObject(id, OpenMode.ForRead).Classifications.TryGetValue(ClassificationDefinitionID, out string shown)
                     ? translator.GetName(shown)
                     : "";
            }
        }
    }
}
