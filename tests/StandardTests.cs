/*
 * Tests that drive the DIN standard as the host would. The constructor sets up the rules and one
 * drawing. The helpers classify spaces by the names the standard's own resources show, and the
 * classification table translates those names back to entry names when a rule reads them. The
 * tests then check which rules fill each set, the two classification tables and which styles the
 * standard owns. They also check the answer each rule gives for chosen spaces, objects, units and
 * neighbours.
 */
using System.Resources;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.SpaceOffsetRulesManager;
using Autodesk.Aec.Structural.DatabaseServices;
using Xunit;

namespace AecSpaceOffsetStandardDIN.Tests
{
    /// <summary>
    /// Each test loads the standard and has it set up its rules and one drawing, as the host does.
    /// </summary>
    public class StandardTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with its own standard and
        /// its own empty drawing.
        /// </summary>
        private readonly AecSpaceOffsetStandardDIN standard = new AecSpaceOffsetStandardDIN();
        private readonly Database db = new Database();

        /// <summary>
        /// The rules are set up before the drawing, in the same order the example host uses.
        /// </summary>
        public StandardTests()
        {
            standard.SetUpRules();
            standard.SetUpDatabase(db, true);
        }

        /// <summary>
        /// Adds a space classified as the host does, by the names that the standard's own
        /// resources show for the entry names.
        /// </summary>
        private ObjectId AddSpace(string spaceType, string areaType = null, double area = 0)
        {
            // Area is the raw area in the drawing's area unit. It defaults to 0 for tests that
            // don't care about size.
            Space space = new Space { Area = area };
            // A null type leaves the space without a classification under that definition, so the
            // table's GetClassificationName answers "" for it.
            Classify(space, standard.SpaceClassification(db), "Space", spaceType);
            Classify(space, standard.AreaClassification(db), "Area", areaType);
            return db.Add(space);
        }

        private static void Classify(DBObject obj, AecSpaceOffsetClassification table, string kind, string name)
        {
            if (name != null)
            {
                // The shown name is looked up for the current UI culture. The table's translator,
                // built from the same resource set, maps it back to the entry name such as "A".
                obj.Classifications[table.ClassificationDefinitionID] =
                    new ResourceManager("AecSpaceOffsetStandardDIN.AecSpaceOffsetStandardDIN" + kind + "Classifications",
                                        typeof(AecSpaceOffsetStandardDIN).Assembly).GetString(name);
            }
        }

        private ClassificationDefinition Definition(AecSpaceOffsetClassification table)
        {
            // The cast holds because the table's Init added, or found, a ClassificationDefinition
            // under this id.
            return (ClassificationDefinition)db.TransactionManager.StartTransaction().GetObject(table.ClassificationDefinitionID, OpenMode.ForRead);
        }

        [Fact]
        public void LoadsItsNameFromItsResources()
        {
            Assert.Equal("DIN 277", standard.Name);
        }

        [Fact]
        public void SetsUpEachRuleInItsSet()
        {
            Assert.IsType<SpaceRuleNet>(standard.NetRules().SpaceRule);
            Assert.IsType<NullSpace>(standard.UsableRules().SpaceRule);
            AecSpaceOffsetRuleSet gross = standard.GrossRules();
            // Assert.Collection also checks order: the host reads void rules in the order they
            // were appended.
            Assert.Collection(gross.SpaceVoidRules,
                              rule => Assert.IsType<RemoveSpaceVoidsAcadRule>(rule),
                              rule => Assert.IsType<RemoveSpaceVoidsFreestandingWallRule>(rule));
            Assert.IsType<BoundingObjectRuleGross>(Assert.Single(gross.BoundingObjectRules));
            Assert.IsType<BoundingAdjacencyRuleGross>(Assert.Single(gross.BoundingAdjacencyRules));
            Assert.IsType<BoundingOpeningRule>(Assert.Single(gross.BoundingOpeningRules));
        }

        [Fact]
        public void MakesBothTablesOncePerDrawingAndDropsThemWithIt()
        {
            AecSpaceOffsetClassification spaceTable = standard.SpaceClassification(db);
            AecSpaceOffsetClassification areaTable = standard.AreaClassification(db);
            ClassificationDefinition spaceTypes = Definition(spaceTable);
            ClassificationDefinition areaTypes = Definition(areaTable);
            // The counts 4 and 3 are the entries in each resource set, because Init adds one shown
            // name per entry.
            Assert.Equal(("SpaceType_DIN", "Space types after DIN 277", 4),
                         (spaceTypes.Name, spaceTypes.Description, spaceTypes.ClassificationNames.Count));
            Assert.Equal(("NetAreaType_DIN", "Net area types after DIN 277", 3),
                         (areaTypes.Name, areaTypes.Description, areaTypes.ClassificationNames.Count));
            Assert.Contains("C: not covered", spaceTypes.ClassificationNames);
            Assert.Contains("Technical area (TF)", areaTypes.ClassificationNames);
            // A second call for the same drawing must hand back the same table, not build a new
            // one.
            Assert.Same(spaceTable, standard.SpaceClassification(db));
            Assert.Same(areaTable, standard.AreaClassification(db));

            // Dispose raises DatabaseToBeDestroyed, and after it the standard is expected to hand
            // out new tables. The in-memory drawing keeps its objects, so the new table's Init
            // finds the definition by name.
            db.Dispose();
            Assert.NotSame(spaceTable, standard.SpaceClassification(db));
            Assert.NotSame(areaTable, standard.AreaClassification(db));
            // A new table finds the drawing's definition rather than adding a second one.
            Assert.Equal(spaceTable.ClassificationDefinitionID, standard.SpaceClassification(db).ClassificationDefinitionID);
        }

        [Fact]
        public void TellsItsTwoDefinitionsFromOtherStyles()
        {
            Assert.True(standard.OwnsStyle(standard.SpaceClassification(db).ClassificationDefinitionID));
            Assert.True(standard.OwnsStyle(standard.AreaClassification(db).ClassificationDefinitionID));
            // A wall's id is no classification definition of the standard, so it must not count as
            // the standard's style.
            Assert.False(standard.OwnsStyle(db.Add(new Wall())));
        }

        [Fact]
        public void SetsTheBoundaryToTheMiddleOfDoorsAndWindows()
        {
            AecBoundingOpeningRule rule = Assert.Single(standard.GrossRules().BoundingOpeningRules);
            // Equal compares the sequences in order: Door first, then Window.
            Assert.Equal(new[] { typeof(Door), typeof(Window) }, rule.RegisteredTypes);
            ObjectId room = db.Add(new Space());
            ObjectId wall = db.Add(new Wall());
            foreach (ObjectId opening in new[] { db.Add(new Door()), db.Add(new Window()) })
            {
                // The neighbour is the null id, and the middle of the opening is still expected.
                Assert.Equal(AecSpaceOffsetOpeningType.kToCenter, rule.Apply(room, ObjectId.Null, wall, opening).Type);
            }
        }

        /// <summary>
        /// Worked rows: 500000 mm² is 0.5 m² and is dropped. 1000000 mm² is exactly 1 m² and is
        /// still dropped, so the bound includes 1 m². 4000000 mm² is 4 m² and is kept. A usable
        /// space of 0.5 m² is kept. In inches, 10 ft² is about 0.93 m² and 11 ft² about 1.02 m².
        /// </summary>
        [Theory]
        [InlineData(BuiltInUnit.SquareMillimeters, BuiltInUnit.SquareMeters, "Technical", 500000, AecSpaceRuleResult.kDiscard)]
        [InlineData(BuiltInUnit.SquareMillimeters, BuiltInUnit.SquareMeters, "Technical", 1000000, AecSpaceRuleResult.kDiscard)]
        [InlineData(BuiltInUnit.SquareMillimeters, BuiltInUnit.SquareMeters, "Technical", 4000000, AecSpaceRuleResult.kOk)]
        [InlineData(BuiltInUnit.SquareMillimeters, BuiltInUnit.SquareMeters, "Usable", 500000, AecSpaceRuleResult.kOk)]
        // 10 ft² is under 1 m², 11 ft² over it.
        [InlineData(BuiltInUnit.SquareInches, BuiltInUnit.SquareFeet, "Technical", 10 * 144, AecSpaceRuleResult.kDiscard)]
        [InlineData(BuiltInUnit.SquareInches, BuiltInUnit.SquareFeet, "Technical", 11 * 144, AecSpaceRuleResult.kOk)]
        public void NetAreaDropsTechnicalSpacesOfOneSquareMetreOrLess(BuiltInUnit areaUnit, BuiltInUnit displayUnit, string areaType, double area, AecSpaceRuleResult expected)
        {
            // Each test has a fresh drawing, so this is the drawing's only setup object, the one
            // GetInstance finds.
            db.Add(new DrawingSetupVariables { AreaUnit = areaUnit, AreaDisplayUnit = displayUnit });
            Assert.Equal(expected, standard.NetRules().SpaceRule.Apply(AddSpace("A", areaType, area)));
        }

        [Fact]
        public void NetAreaDropsANullSpaceAndKeepsATechnicalSpaceWithoutSetupVariables()
        {
            AecSpaceRule rule = standard.NetRules().SpaceRule;
            // For the null id, Transaction.GetObject answers null instead of an object.
            Assert.Equal(AecSpaceRuleResult.kDiscard, rule.Apply(ObjectId.Null));
            // Without a setup object the area is not compared, so even a 0.5 technical space
            // stays.
            Assert.Equal(AecSpaceRuleResult.kOk, rule.Apply(AddSpace("A", "Technical", 0.5)));
        }

        [Fact]
        public void UsableAreaDropsEverySpace()
        {
            // Even a 12 usable space is dropped: the usable rule set keeps no space.
            Assert.Equal(AecSpaceRuleResult.kDiscard, standard.UsableRules().SpaceRule.Apply(AddSpace("A", "Usable", 12)));
        }

        [Fact]
        public void GrossVoidsOfWallsStayAsOuterRingsAndOthersGo()
        {
            ObjectId space = AddSpace("A");
            foreach (AecSpaceVoidRule rule in standard.GrossRules().SpaceVoidRules)
            {
                // The rule registering Wall must keep the void as a separate outer ring, and the
                // other rule must remove it.
                Assert.Equal(rule.RegisteredTypes.Contains(typeof(Wall)) ? AecSpaceOffsetVoidType.kSeparateOuterRing : AecSpaceOffsetVoidType.kRemove,
                             rule.Apply(space, new Ring()).Type);
            }
        }

        /// <summary>
        /// Column and slab are both Member and differ only by MemberType, so the rule must look
        /// past the object's type.
        /// </summary>
        public static TheoryData<DBObject, bool> BoundingObjects => new TheoryData<DBObject, bool>
        {
            { new Member { MemberType = MemberType.MtSlab }, false },
            { new MassElement(), false },
            { new MultiViewBlockReference(), false },
            { new Stair(), false },
            { new Member { MemberType = MemberType.MtColumn }, true },
            { new Wall(), true },
        };

        [Theory]
        [MemberData(nameof(BoundingObjects))]
        public void GrossBoundsSpacesByObjectType(DBObject obj, bool bounds)
        {
            AecBoundingObjectRule rule = standard.GrossRules().BoundingObjectRules[0];
            // kAllTypes makes the host ask this rule for every object type, so the rule itself
            // sorts objects by type.
            Assert.Contains(typeof(kAllTypes), rule.RegisteredTypes);
            Assert.Equal(bounds, rule.Apply(AddSpace("A"), db.Add(obj)));
        }

        /// <summary>
        /// "no space" and "no neighbour" stand for the null id. A null type leaves the space
        /// unclassified. Traces: A beside A goes to the centre, A beside C to the opposite side,
        /// and B beside A to the adjacent side.
        /// </summary>
        [Theory]
        [InlineData("A", "A", "kOffsetToCenter")]
        [InlineData("Exterior", null, "kOffsetToCenter")]
        [InlineData("A", "no neighbour", "kOffsetToOpposite")]
        [InlineData("A", "C", "kOffsetToOpposite")]
        [InlineData("B", "A", "kOffsetToAdjacent")]
        [InlineData("C", "B", "kOffsetToAdjacent")]
        [InlineData(null, "A", null)]
        [InlineData("no space", "Exterior", "kOffsetToCenter")]
        public void GrossOffsetsByTheSpaceTypesOfBothSides(string spaceType, string neighbourType, string expected)
        {
            ObjectId space = spaceType == "no space" ? ObjectId.Null : AddSpace(spaceType);
            ObjectId neighbour = neighbourType == "no neighbour" ? ObjectId.Null : AddSpace(neighbourType);
            AecSpaceOffsetInfo offset = standard.GrossRules().BoundingAdjacencyRules[0].Apply(space, db.Add(new Wall()), neighbour);
            // offset?.ToString() turns a null answer into null, so the unclassified row can expect
            // null.
            Assert.Equal(expected, offset?.ToString());
        }
    }
}
