// Stand-in for the CAD host's API (its drawing database and runtime), not the host itself: an
// in-memory drawing with only the members that the standard, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// An in-memory drawing. It holds the objects the host adds and raises DatabaseToBeDestroyed
    /// when it is disposed.
    /// </summary>
    public class Database : IDisposable
    {
        private readonly List<DBObject> objects = new List<DBObject>();

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public event EventHandler DatabaseToBeDestroyed;

        /// <summary>
        /// Adds an object to the drawing and answers its id.
        /// </summary>
        public ObjectId Add(DBObject obj)
        {
            objects.Add(obj);
            obj.ObjectId = new ObjectId(this, objects.Count);
            return obj.ObjectId;
        }

        internal IEnumerable<DBObject> Objects => objects;

        internal DBObject GetObject(ObjectId id)
        {
            return objects[id.Handle - 1];
        }

        public void Dispose()
        {
            DatabaseToBeDestroyed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// An object's drawing and its place there. The default value is the null id.
    /// </summary>
    public readonly record struct ObjectId(Database Database, int Handle)
    {
        public static ObjectId Null => default;

        public bool IsNull => Database == null;
    }

    public enum OpenMode
    {
        ForRead
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    /// <summary>
    /// The drawing is in memory, so objects are handed out directly and nothing is undone.
    /// </summary>
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.IsNull ? null : id.Database.GetObject(id);
        }

        public void Commit()
        {
        }

        public void Abort()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DBObject
    {
        public ObjectId ObjectId { get; internal set; }

        /// <summary>
        /// The shown name of the classification the object holds under each classification
        /// definition's id. The host sets them.
        /// </summary>
        public Dictionary<ObjectId, string> Classifications { get; } = new Dictionary<ObjectId, string>();
    }

    public class Curve : DBObject
    {
        /// <summary>
        /// The raw area, in the drawing's area unit.
        /// </summary>
        public double Area { get; set; }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    public class DynamicLinker
    {
        /// <summary>
        /// The product's language: here the current UI culture's.
        /// </summary>
        public int ProductLcid => CultureInfo.CurrentUICulture.LCID;
    }
}
