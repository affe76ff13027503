using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.SpaceOffsetRulesManager;
using Xunit;

namespace AecSpaceOffsetStandardDIN.Tests
{
    /// <summary>
    /// Each test loads the standard and has it set up its rules and one drawing, as the host does.
    /// </summary>
    public class StandardTests
    {
        private readonly AecSpaceOffsetStandardDIN standard = new AecSpaceOffsetStandardDIN();
        private readonly Database db = new Database();

        public StandardTests()
        {
            standard.SetUpRules();
            standard.SetUpDatabase(db, true);
        }

        private ClassificationDefinition Definition(AecSpaceOffsetClassification table)
        {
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
            Assert.Equal(("SpaceType_DIN", "Space types after DIN 277", 4),
                         (spaceTypes.Name, spaceTypes.Description, spaceTypes.ClassificationNames.Count));
            Assert.Equal(("NetAreaType_DIN", "Net area types after DIN 277", 3),
                         (areaTypes.Name, areaTypes.Description, areaTypes.ClassificationNames.Count));
            Assert.Contains("C: not covered", spaceTypes.ClassificationNames);
            Assert.Contains("Technical area (TF)", areaTypes.ClassificationNames);
            Assert.Same(spaceTable, standard.SpaceClassification(db));
            Assert.Same(areaTable, standard.AreaClassification(db));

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
            Assert.False(standard.OwnsStyle(db.Add(new Wall())));
        }

        [Fact]
        public void SetsTheBoundaryToTheMiddleOfDoorsAndWindows()
        {
            AecBoundingOpeningRule rule = Assert.Single(standard.GrossRules().BoundingOpeningRules);
            Assert.Equal(new[] { typeof(Door), typeof(Window) }, rule.RegisteredTypes);
            ObjectId room = db.Add(new Space());
            ObjectId wall = db.Add(new Wall());
            foreach (ObjectId opening in new[] { db.Add(new Door()), db.Add(new Window()) })
            {
                Assert.Equal(AecSpaceOffsetOpeningType.kToCenter, rule.Apply(room, ObjectId.Null, wall, opening).Type);
            }
        }
    }
}
