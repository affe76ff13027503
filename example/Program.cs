// The example host: does the CAD host's part on the stand-in of stubs/. It loads the standard, has
// it set up its rules and a small metric drawing, and prints what each rule answers there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.SpaceOffsetRulesManager;
using Autodesk.Aec.Structural.DatabaseServices;
using Standard = AecSpaceOffsetStandardDIN.AecSpaceOffsetStandardDIN;

Standard standard = new Standard();
Console.WriteLine("Standard: " + standard.Name);
standard.SetUpRules();
using Database db = new Database();
standard.SetUpDatabase(db, true);
// Raw areas in square millimetres, shown in square metres.
db.Add(new DrawingSetupVariables { AreaUnit = BuiltInUnit.SquareMillimeters, AreaDisplayUnit = BuiltInUnit.SquareMeters });

ObjectId spaceTypes = standard.SpaceClassification(db).ClassificationDefinitionID;
ObjectId areaTypes = standard.AreaClassification(db).ClassificationDefinitionID;
Console.WriteLine($"Style SpaceType_DIN is the standard's: {standard.OwnsStyle(spaceTypes)}");
Console.WriteLine($"Style NetAreaType_DIN is the standard's: {standard.OwnsStyle(areaTypes)}");

// Each space: its DIN space type, its net-area type and its area in square metres.
Dictionary<string, ObjectId> spaces = new Dictionary<string, ObjectId>();
foreach ((string label, string spaceType, string areaType, double squareMeters) in new[]
{
    ("office (A)", "A", "Usable", 12.0),
    ("loggia (B)", "B", null, 6.0),
    ("terrace (C)", "C", null, 20.0),
    ("exterior", "Exterior", null, 50.0),
    ("unclassified", null, null, 3.0),
    ("shaft (A, technical)", "A", "Technical", 0.5),
    ("plant room (A, technical)", "A", "Technical", 4.0),
})
{
    Space space = new Space { Area = squareMeters * 1e6 };
    Classify(space, spaceTypes, "Space", spaceType);
    Classify(space, areaTypes, "Area", areaType);
    spaces[label] = db.Add(space);
}
Console.WriteLine($"Style of a wall is the standard's: {standard.OwnsStyle(db.Add(new Wall()))}");

foreach ((string label, ObjectId id) in spaces)
{
    Console.WriteLine($"Space {label}: net {standard.NetRules().SpaceRule.Apply(id)}, usable {standard.UsableRules().SpaceRule.Apply(id)}");
}

AecSpaceOffsetRuleSet gross = standard.GrossRules();
ObjectId office = spaces["office (A)"];
foreach ((string label, DBObject obj) in new (string, DBObject)[]
{
    ("structural slab", new Member { MemberType = MemberType.MtSlab }),
    ("structural column", new Member { MemberType = MemberType.MtColumn }),
    ("mass element", new MassElement()),
    ("multi-view block", new MultiViewBlockReference()),
    ("stair", new Stair()),
    ("wall", new Wall()),
})
{
    Console.WriteLine($"Bounding object {label}: bounds the space {gross.BoundingObjectRules[0].Apply(office, db.Add(obj))}");
}

ObjectId wall = db.Add(new Wall());
foreach ((string space, string neighbour) in new[]
{
    ("office (A)", "terrace (C)"), ("office (A)", "plant room (A, technical)"), ("office (A)", null), ("loggia (B)", "office (A)"),
    ("terrace (C)", "loggia (B)"), ("exterior", "unclassified"), ("unclassified", "office (A)"),
})
{
    ObjectId idAdjSpace = neighbour == null ? ObjectId.Null : spaces[neighbour];
    AecSpaceOffsetInfo offset = gross.BoundingAdjacencyRules[0].Apply(spaces[space], wall, idAdjSpace);
    Console.WriteLine($"Adjacency {space} beside {neighbour ?? "no neighbour"}: {offset?.ToString() ?? "null"}");
}

// The host asks the void rule registered for the object that left the void, else the one that
// registers no type.
foreach (Type source in new[] { typeof(Wall), typeof(MassElement) })
{
    AecSpaceVoidRule rule = gross.SpaceVoidRules.FirstOrDefault(r => r.RegisteredTypes.Contains(source))
                         ?? gross.SpaceVoidRules.First(r => r.RegisteredTypes.Count == 0);
    Console.WriteLine($"Void left by a {source.Name}: {rule.Apply(office, new Ring()).Type}");
}

foreach (DBObject opening in new DBObject[] { new Door(), new Window() })
{
    AecBoundingOpeningRule rule = gross.BoundingOpeningRules.First(r => r.RegisteredTypes.Contains(opening.GetType()));
    Console.WriteLine($"Opening {opening.GetType().Name}: {rule.Apply(office, spaces["loggia (B)"], wall, db.Add(opening)).Type}");
}

// The host classifies an object by the name that the standard's resources show for the entry name.
static void Classify(DBObject obj, ObjectId definition, string kind, string name)
{
    if (name != null)
    {
        obj.Classifications[definition] =
            new ResourceManager("AecSpaceOffsetStandardDIN.AecSpaceOffsetStandardDIN" + kind + "Classifications",
                                typeof(Standard).Assembly).GetString(name);
    }
}
