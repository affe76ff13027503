/*
 * Defines a space offset standard that decides how the gross, net and usable boundaries of spaces
 * are built. The standard class keeps one space classification and one area classification per
 * drawing database. Each is created when the host calls InitDatabase or when it is first looked
 * up, and both are dropped when that database raises DatabaseToBeDestroyed. InitRules plugs the
 * rule classes below into the net, usable and gross rule sets. The adjacency and net rules hold a
 * reference back to the standard so they can read a space's classification name while they run.
 */
using System;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Aec.Geometry;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Arch.DatabaseServices;

using Autodesk.Aec.SpaceOffsetRulesManager;


namespace AecSpaceOffsetStandardDIN

{
    /// <summary>
    /// Standard registered with the offset rules manager; it holds localized resources and the
    /// per-database classification caches that its rules query.
    /// </summary>
    public class AecSpaceOffsetStandardDIN : AecSpaceOffsetStandard
    {
        #region AecSpaceOffsetStandard
        private System.Resources.ResourceManager resourceManager;
        private CultureInfo cultureInfo;
        /// <summary>
        /// Passed by ref into every space classification Init call, so one translator field serves
        /// all databases rather than one per database.
        /// </summary>
        private DictionaryRecordAlternateNameTranslator spaceClassificationTranslator;
        private DictionaryRecordAlternateNameTranslator areaClassificationTranslator;
        /// <summary>
        /// One delegate instance shared by the space and area paths, created on first use.
        /// </summary>
        private EventHandler mDatabaseToBeDestroyedEventHandler;

        /// <summary>
        /// Space classifications keyed by database; an entry exists only if its Init call
        /// succeeded.
        /// </summary>
        Dictionary<Database, AecSpaceOffsetClassification> spaceClassifications = new Dictionary<Database, AecSpaceOffsetClassification>();
        
        /// <summary>
        /// Creates the entry on demand, marked as current. If Init reports failure no entry is
        /// added, so the indexer lookup below throws KeyNotFoundException.
        /// </summary>
        public AecSpaceOffsetClassification SpaceClassification(Database database)
        {
            if (!spaceClassifications.ContainsKey(database))
            {
                initSpaceClassification(database, true);
            }
            return spaceClassifications[database];
        }

        /// <summary>
        /// Repeated calls for a database that already has an entry return at once, before any event
        /// subscription. The resource base name, the "SpaceType_DIN" name and the localized display
        /// name select which classification definition Init sets up.
        /// </summary>
        private void initSpaceClassification(Database database, bool isCurrent)
        {
            if (spaceClassifications.ContainsKey(database))
                return;

            AecSpaceOffsetClassification spaceClassification = new AecSpaceOffsetClassification();
            if (spaceClassification.Init(database
                                       , Assembly.GetExecutingAssembly()
                                       , cultureInfo
                                       , "AecSpaceOffsetStandardDIN.AecSpaceOffsetStandardDINSpaceClassifications"
                                       , "SpaceType_DIN"
                                       , resourceManager.GetString("SpaceClassification", cultureInfo)
                                       , ref spaceClassificationTranslator
                                       , isCurrent)
            )
            {
                spaceClassifications.Add(database, spaceClassification);
            }
            // The handler is subscribed even when Init failed. Because the area path subscribes
            // the same delegate too, a fully initialized database gets it twice, so the handler
            // runs twice on teardown.
            if (mDatabaseToBeDestroyedEventHandler == null)
            {
                mDatabaseToBeDestroyedEventHandler = new EventHandler(DatabaseToBeDestroyed);
            }                        
            database.DatabaseToBeDestroyed += mDatabaseToBeDestroyedEventHandler;
        }

        /// <summary>
        /// A database with no entry is left alone, so this can run more than once for the same
        /// database.
        /// </summary>
        private void removeSpaceClassification(Database database)
        {
            if (spaceClassifications.ContainsKey(database))
            {
                spaceClassifications.Remove(database);
            }            
        }

        /// <summary>
        /// Area classifications keyed by database; same lifetime rules as spaceClassifications.
        /// </summary>
        Dictionary<Database, AecSpaceOffsetClassification> areaClassifications = new Dictionary<Database, AecSpaceOffsetClassification>();

        public AecSpaceOffsetClassification AreaClassification(Database database)
        {
            if (!areaClassifications.ContainsKey(database))
            {
                initAreaClassification(database, true);
            }
            return (areaClassifications[database]);
        }

        /// <summary>
        /// Mirrors initSpaceClassification, but uses the area resources, the "NetAreaType_DIN" name
        /// and the area translator.
        /// </summary>
        private void initAreaClassification(Database database, bool isCurrent)
        {
            if (areaClassifications.ContainsKey(database))
                return;

            AecSpaceOffsetClassification areaClassification = new AecSpaceOffsetClassification();
            if (areaClassification.Init(database
                                       , Assembly.GetExecutingAssembly()
                                       , cultureInfo
                                       , "AecSpaceOffsetStandardDIN.AecSpaceOffsetStandardDINAreaClassifications"
                                       , "NetAreaType_DIN"
                                       , resourceManager.GetString("AreaClassification", cultureInfo)
                                       , ref areaClassificationTranslator
                                       , isCurrent)
            )
            {
                areaClassifications.Add(database, areaClassification);
            }
            if (mDatabaseToBeDestroyedEventHandler == null)
            {
                mDatabaseToBeDestroyedEventHandler = new EventHandler(DatabaseToBeDestroyed);
            }                        
            database.DatabaseToBeDestroyed += mDatabaseToBeDestroyedEventHandler;
        }

        /// <summary>
        /// No-op when the database has no entry, which the repeated teardown callback relies on.
        /// </summary>
        private void removeAreaClassification(Database database)
        {
            if (areaClassifications.ContainsKey(database))
            {
                areaClassifications.Remove(database);
            }
        }

        /// <summary>
        /// The culture and resource manager must be set before GetString is called here and before
        /// any init method runs, since those methods read both fields.
        /// </summary>
        public AecSpaceOffsetStandardDIN()
        {
            int productLcid = SystemObjects.DynamicLinker.ProductLcid;
            // The culture comes from the host product's LCID with user overrides enabled, so
            // localized names follow the product language.
            cultureInfo = new CultureInfo(productLcid, true);
            resourceManager = new System.Resources.ResourceManager("AecSpaceOffsetStandardDIN.AecSpaceOffsetStandardDINProperties", Assembly.GetExecutingAssembly());
            SetName(resourceManager.GetString("Name", cultureInfo));

            spaceClassificationTranslator = null;
            areaClassificationTranslator = null;
        }

        /// <summary>
        /// Net spaces go through SpaceRuleNet, and every usable space is discarded by NullSpace.
        /// Gross boundaries get two void rules, an object filter, the classification-based
        /// adjacency rule and the door/window opening rule.
        /// </summary>
        protected override void InitRules()
        {
            NetRules().SetSpaceRule(new SpaceRuleNet(this));
            UsableRules().SetSpaceRule(new NullSpace());

            GrossRules().AppendSpaceVoidRule(new RemoveSpaceVoidsAcadRule());
            GrossRules().AppendSpaceVoidRule(new RemoveSpaceVoidsFreestandingWallRule());
            GrossRules().AppendBoundingObjectRule(new BoundingObjectRuleGross());
            GrossRules().AppendBoundingAdjacencyRule(new BoundingAdjacencyRuleGross(this));
            GrossRules().AppendBoundingOpeningRule(new BoundingOpeningRule());
        }

        /// <summary>
        /// Host-driven setup passes isCurrent through, while the on-demand getters always pass
        /// true.
        /// </summary>
        protected override void InitDatabase(Database database, bool isCurrent)
        {
            initSpaceClassification(database, isCurrent);
            initAreaClassification(database, isCurrent);
        }

        /// <summary>
        /// Runs once per subscription, so usually twice per database; the removals tolerate keys
        /// that are already gone.
        /// </summary>
        private void DatabaseToBeDestroyed(object sender, EventArgs e)
        {
            Database db = (Database)sender;
            removeSpaceClassification(db);
            removeAreaClassification(db);
        }

        /// <summary>
        /// A style counts as standard when its id matches either classification definition. Calling
        /// the getters may first create the classifications for that style's database.
        /// </summary>
        protected override bool IsStandardStyle(ObjectId idStyle)
        {
            return idStyle == SpaceClassification(idStyle.Database).ClassificationDefinitionID ||
                   idStyle == AreaClassification(idStyle.Database).ClassificationDefinitionID;
        }
        #endregion
    }

    #region Opening Restrictions
    /// <summary>
    /// Applies to doors and windows, which are registered as the types this rule handles.
    /// </summary>
    public class BoundingOpeningRule : AecBoundingOpeningRule
    {
        public BoundingOpeningRule()
        {
            RegisterType(typeof(Door));
            RegisterType(typeof(Window));
        }

        /// <summary>
        /// Ignores all four ids and always offsets to the opening's center.
        /// </summary>
        public override AecSpaceOffsetOpeningInfo Apply(ObjectId idSpace                                     
                                                      , ObjectId idAdjSpace
                                                      , ObjectId idObject
                                                      , ObjectId idOpening)
        {
            return new AecSpaceOffsetOpeningInfo(AecSpaceOffsetOpeningType.kToCenter);
        }
    }
    #endregion

    #region Object Restrictions
    /// <summary>
    /// Gross-boundary object filter registered for all object types.
    /// </summary>
    public class BoundingObjectRuleGross : AecBoundingObjectRule
    {
        public BoundingObjectRuleGross()
        {
            RegisterType(typeof(kAllTypes));
        }
        /// <summary>
        /// Returns true unless the object is a structural slab member, a mass element, a multi-view
        /// block reference or a stair. The checks are tried in that order, and each later cast runs
        /// only while the object still bounds.
        /// </summary>
        public override bool Apply(ObjectId idSpace, ObjectId idObject)
        {
            bool bBoundsSpace = true;

            Database db = idObject.Database;
            // The transaction only reads objects and is committed before the result is returned.
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                // The as-cast yields null for anything that is not a structural member, leaving
                // bBoundsSpace true for the next check.
                Autodesk.Aec.Structural.DatabaseServices.Member structMember =
                    t.GetObject(idObject, OpenMode.ForRead)
                     as Autodesk.Aec.Structural.DatabaseServices.Member;
                if (structMember != null)
                {
                    Autodesk.Aec.Structural.DatabaseServices.MemberType memberType = structMember.MemberType;

                    if (memberType == Autodesk.Aec.Structural.DatabaseServices.MemberType.MtSlab)
                    {
                        bBoundsSpace = false;
                    }
                }

                if (bBoundsSpace == true)
                {
                    MassElement massElement =
                        t.GetObject(idObject, OpenMode.ForRead)
                         as MassElement;
                    if (massElement != null)
                    {
                        bBoundsSpace = false;
                    }
                }

                if (bBoundsSpace == true)
                {
                    MultiViewBlockReference componentInstance =
                        t.GetObject(idObject, OpenMode.ForRead)
                         as MultiViewBlockReference;
                    if (componentInstance != null)
                    {
                        bBoundsSpace = false;
                    }
                }

                if (bBoundsSpace == true)
                {
                    Stair stair =
                        t.GetObject(idObject, OpenMode.ForRead)
                         as Stair;
                    if (stair != null)
                    {
                        bBoundsSpace = false;
                    }
                }

                t.Commit();
            }
            return bBoundsSpace;
        }
    }
    #endregion

    #region Adjacency Restrictions
    public class BoundingAdjacencyRuleGross : AecBoundingAdjacencyRule
    {
        AecSpaceOffsetStandardDIN standard;

        public BoundingAdjacencyRuleGross(AecSpaceOffsetStandardDIN standardDIN)
        {
            standard = standardDIN;
        }

        /// <summary>
        /// Chooses the offset from the space classification names of the two spaces. A null id
        /// leaves its name as "". No adjacent space gives kOffsetToOpposite, and equal names or an
        /// "Exterior"/"" pair give kOffsetToCenter. A, B and C then offset to the opposite side
        /// only against the listed lower or unclassified neighbours. For example, space "A" next to
        /// "C" gives kOffsetToOpposite, while "C" next to "A" keeps kOffsetToAdjacent. Any other
        /// space name, such as "" next to "A", yields null.
        /// </summary>
        public override AecSpaceOffsetInfo Apply(ObjectId idSpace
                                               , ObjectId idObject
                                               , ObjectId idAdjSpace)
        {
            string spaceClassification = "";
            string adjSpaceClassification = "";

            if (!idSpace.IsNull)
                spaceClassification = standard.SpaceClassification(idSpace.Database).GetClassificationName(idSpace);
            if (!idAdjSpace.IsNull)
                adjSpaceClassification = standard.SpaceClassification(idAdjSpace.Database).GetClassificationName(idAdjSpace);

            // Default for A/B/C pairs that none of the inner conditions below match.
            AecSpaceOffsetInfo rslt = AecSpaceOffsetInfo.kOffsetToAdjacent;
            if (idAdjSpace.IsNull)
                rslt = AecSpaceOffsetInfo.kOffsetToOpposite;
            else if (spaceClassification == adjSpaceClassification || 
                     (spaceClassification == "Exterior" && adjSpaceClassification == "" ) ||
                     (spaceClassification == "" && adjSpaceClassification == "Exterior"))
                rslt = AecSpaceOffsetInfo.kOffsetToCenter;
            else if (spaceClassification == "A")
            {
                if (adjSpaceClassification == ""
                 || adjSpaceClassification == "B"
                 || adjSpaceClassification == "C"
                 || adjSpaceClassification == "Exterior")
                    rslt = AecSpaceOffsetInfo.kOffsetToOpposite;
            }
            else if (spaceClassification == "B")
            {
                if (adjSpaceClassification == ""
                 || adjSpaceClassification == "C"
                 || adjSpaceClassification == "Exterior")
                    rslt = AecSpaceOffsetInfo.kOffsetToOpposite;
            }
            else if (spaceClassification == "C")
            {
                if (adjSpaceClassification == ""
                 || adjSpaceClassification == "Exterior")
                    rslt = AecSpaceOffsetInfo.kOffsetToOpposite;
            }
            else
            {
                // Reached when the space's own name is not A, B or C and no earlier branch
                // matched, for example "Exterior" next to "B".
                rslt = null;
            }

            return rslt;
        }
    }
    #endregion

    #region Gross,Net,Usable Rules
    /// <summary>
    /// Net rule that drops small spaces whose area classification is "Technical"; every other space
    /// passes.
    /// </summary>
    public class SpaceRuleNet : AecSpaceRule
    {
        AecSpaceOffsetStandardDIN standard;

        public SpaceRuleNet(AecSpaceOffsetStandardDIN standardDIN)
        {
            standard = standardDIN;
        }

        /// <summary>
        /// A null id is discarded. Otherwise the name comes from the area classification, not the
        /// space classification the adjacency rule uses.
        /// </summary>
        public override AecSpaceRuleResult Apply(ObjectId idSpace)
        {
            AecSpaceRuleResult rslt = AecSpaceRuleResult.kOk;
            if (idSpace.IsNull) return AecSpaceRuleResult.kDiscard;

            string spaceClassification = standard.AreaClassification(idSpace.Database).GetClassificationName(idSpace);
            if (spaceClassification == "Technical")
            {
                Database db = idSpace.Database;
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // If the object is not a Space, or the drawing setup cannot be read, the
                        // result stays kOk.
                        Space space = t.GetObject(idSpace, OpenMode.ForRead) as Space;
                        if (space != null)
                        {
                            ObjectId idDwgSetup = DrawingSetupVariables.GetInstance(db, false);
                            DrawingSetupVariables varsDwgSetup = t.GetObject(idDwgSetup, OpenMode.ForRead) as DrawingSetupVariables;
                            if (varsDwgSetup != null)
                            {
                                // The space's curve area in drawing units is first converted to
                                // the current area display unit and then from that unit to square
                                // meters. For example, 10 square feet is about 0.93 m², which is
                                // discarded.
                                double dNetArea =
                                AecSpaceOffsetStandard.ConvertUnit(varsDwgSetup.AreaDisplayUnit,
                                                                   BuiltInUnit.SquareMeters,
                                                                   varsDwgSetup.ConvertToCurrentAreaDisplay(((Autodesk.AutoCAD.DatabaseServices.Curve)space).Area));
                                // The comparison is inclusive, so a technical space of exactly 1
                                // m² is also discarded.
                                if (dNetArea <= 1)
                                {
                                    rslt = AecSpaceRuleResult.kDiscard;
                                }
                            }
                        }
                        t.Commit();
                    }
                    catch (System.Exception)
                    {
                        // The transaction is aborted before the exception is rethrown, so a
                        // failure is not committed.
                        t.Abort();
                        throw;
                    }
                }
            }

            return rslt;
        }
    }

    /// <summary>
    /// Discards every space it receives; it serves as the usable-area rule, so this standard keeps
    /// no usable spaces.
    /// </summary>
    public class NullSpace : AecSpaceRule
    {
        public NullSpace()
        {}

        public override AecSpaceRuleResult Apply(ObjectId idSpace)
        {
            return AecSpaceRuleResult.kDiscard;
        }
    }

    /// <summary>
    /// Unlike the wall rule below, this registers no type, and it returns kRemove for every ring it
    /// is given.
    /// </summary>
    public class RemoveSpaceVoidsAcadRule : AecSpaceVoidRule
    {
        public RemoveSpaceVoidsAcadRule()
        {
        }
        public override AecSpaceOffsetVoidInfo Apply(ObjectId idSpace, Ring ring)
        {
            return new AecSpaceOffsetVoidInfo(AecSpaceOffsetVoidType.kRemove);
        }
    }

    /// <summary>
    /// Registered for walls and returns kSeparateOuterRing for every ring it is given.
    /// </summary>
    public class RemoveSpaceVoidsFreestandingWallRule : AecSpaceVoidRule
    {
        public RemoveSpaceVoidsFreestandingWallRule()
        {
            RegisterType(typeof(Wall));
        }
        public override AecSpaceOffsetVoidInfo Apply(ObjectId idSpace, Ring ring)
        {
            return new AecSpaceOffsetVoidInfo(AecSpaceOffsetVoidType.kSeparateOuterRing);
        }
    }
    #endregion
}
