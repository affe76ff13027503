// Stand-in for the CAD host's API (its building objects, units and classifications), not the host
// itself: only the members that the standard, the example host and the tests call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Geometry
{
    /// <summary>
    /// A closed loop of a space's boundary, such as a void.
    /// </summary>
    public class Ring
    {
    }
}

namespace Autodesk.Aec.DatabaseServices
{
    public class MassElement : DBObject
    {
    }

    public class MultiViewBlockReference : DBObject
    {
    }

    /// <summary>
    /// Translates the name of a classification shown in the product's language back to its entry
    /// name, such as "A" or "Technical".
    /// </summary>
    public class DictionaryRecordAlternateNameTranslator
    {
        private readonly Dictionary<string, string> names = new Dictionary<string, string>();

        public DictionaryRecordAlternateNameTranslator(ResourceSet entries)
        {
            foreach (DictionaryEntry entry in entries)
            {
                names[(string)entry.Value] = (string)entry.Key;
            }
        }

        /// <summary>
        /// A name that the set does not hold is its own entry name.
        /// </summary>
        public string GetName(string alternateName)
        {
            return names.TryGetValue(alternateName, out string name) ? name : alternateName;
        }
    }
}

namespace Autodesk.Aec.ApplicationServices
{
    public enum BuiltInUnit
    {
        SquareMillimeters,
        SquareMeters,
        SquareInches,
        SquareFeet
    }

    /// <summary>
    /// The drawing's one setup object: the unit raw areas are in, and the unit areas are shown in.
    /// </summary>
    public class DrawingSetupVariables : DBObject
    {
        public BuiltInUnit AreaUnit { get; set; }

        public BuiltInUnit AreaDisplayUnit { get; set; }

        public static ObjectId GetInstance(Database database, bool create)
        {
            DrawingSetupVariables vars = database.Objects.OfType<DrawingSetupVariables>().FirstOrDefault();
            if (vars != null)
                return vars.ObjectId;
            return create ? database.Add(new DrawingSetupVariables()) : ObjectId.Null;
        }

        public double ConvertToCurrentAreaDisplay(double area)
        {
            return Convert(AreaUnit, AreaDisplayUnit, area);
        }

        internal static double Convert(BuiltInUnit from, BuiltInUnit to, double value)
        {
            return value * SquareMeters(from) / SquareMeters(to);
        }

        private static double SquareMeters(BuiltInUnit unit)
        {
            switch (unit)
            {
                case BuiltInUnit.SquareMillimeters: return 1e-6;
                case BuiltInUnit.SquareInches: return 0.0254 * 0.0254;
                case BuiltInUnit.SquareFeet: return 0.3048 * 0.3048;
                default: return 1;
            }
        }
    }
}

namespace Autodesk.Aec.PropertyData.DatabaseServices
{
    /// <summary>
    /// A named list of classifications, by the names shown in the product's language.
    /// </summary>
    public class ClassificationDefinition : DBObject
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public List<string> ClassificationNames { get; } = new List<string>();
    }
}

namespace Autodesk.Aec.Arch.DatabaseServices
{
    public class Space : Curve
    {
    }

    public class Door : DBObject
    {
    }

    public class Window : DBObject
    {
    }

    public class Wall : DBObject
    {
    }

    public class Stair : DBObject
    {
    }
}

namespace Autodesk.Aec.Structural.DatabaseServices
{
    public enum MemberType
    {
        MtColumn,
        MtSlab
    }

    public class Member : DBObject
    {
        public MemberType MemberType { get; set; }
    }
}
