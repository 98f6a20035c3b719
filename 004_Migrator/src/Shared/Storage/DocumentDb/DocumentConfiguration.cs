/*
 * Describes, for each document type, where the document store finds keys and where it writes the
 * values it keeps beside a document. The store passes a DocumentMetadata to Apply, which either
 * hands it to the Map callback or writes it into the configured properties through reflection. The
 * non-generic base lets DocumentDatabase keep configurations of any type in one dictionary and
 * call them with plain objects. DocumentQuery picks either every document of a type or those with
 * the given ids.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Values the store keeps beside a document; handed to the Map callback after a read or write.
    /// </summary>
    public sealed class DocumentMetadata
    {
        /// <summary>
        /// On a write this is the key being stored; on a read it is the stored text Id, converted
        /// by ToKey to PrimaryKeyType.
        /// </summary>
        public object PrimaryKey { get; internal set; }
        public string Timestamp { get; internal set; }
        public DateTime UpdatedUtcTime { get; internal set; }
    }

    public abstract class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>() => new DocumentConfiguration<T>();

        /// <summary>
        /// When true, a key of 0 makes CreateAsync draw the next value from the type's sequence.
        /// </summary>
        internal bool AutoIncrement { get; set; }
        internal abstract object GetPrimaryKey(object document);
        internal abstract void SetPrimaryKey(object document, object key);
        internal abstract string GetUniqueKey(object document);
        internal abstract object Apply(object document, DocumentMetadata metadata);
        /// <summary>
        /// Null when the type has no primary key property; ToKey then returns stored ids as
        /// strings.
        /// </summary>
        internal Type PrimaryKeyType { get; set; }
    }

    /// <summary>
    /// How documents of one type are stored: the primary key (by default an "Id" property,
    /// else the store's row number), a unique key, and the timestamp and update-time members
    /// the store fills in.
    /// </summary>
    public sealed class DocumentConfiguration<T> : DocumentConfiguration
    {
        /// <summary>
        /// This is the public "Id" property found by reflection, or null when T has none.
        /// </summary>
        private PropertyInfo primaryKey = typeof(T).GetProperty("Id");
        private Func<T, string> uniqueKey;
        private PropertyInfo timestamp;
        private PropertyInfo updatedUtcTime;
        private Func<T, DocumentMetadata, T> map;

        internal DocumentConfiguration()
        {
            PrimaryKeyType = primaryKey?.PropertyType;
            // An int Id turns auto-increment on; a string or long Id leaves it off.
            AutoIncrement = primaryKey != null && primaryKey.PropertyType == typeof(int);
        }

        public DocumentConfiguration<T> SetPrimaryKey<TKey>(Expression<Func<T, TKey>> key, bool autoIncrement)
        {
            primaryKey = GetProperty(key);
            PrimaryKeyType = typeof(TKey);
            AutoIncrement = autoIncrement;
            return this;
        }

        public DocumentConfiguration<T> SetCompositeUniqueKey(Expression<Func<T, string>> key, Func<string, string> transform)
        {
            var getter = key.Compile();
            // The stored UniqueKey is transform applied to the getter's result, worked out at each
            // write after Apply has run.
            uniqueKey = document => transform(getter(document));
            return this;
        }

        public DocumentConfiguration<T> SetUpdatedUtcTime(Expression<Func<T, DateTime>> member, bool setOnCreateOnly)
        {
            updatedUtcTime = GetProperty(member);
            return this;
        }

        public DocumentConfiguration<T> SetTimestamp(Expression<Func<T, string>> member)
        {
            timestamp = GetProperty(member);
            return this;
        }

        /// <summary>
        /// A Map callback replaces the default Apply entirely: key, timestamp and update time are
        /// not set through reflection, and the callback's return value becomes the document.
        /// </summary>
        public DocumentConfiguration<T> Map(Func<T, DocumentMetadata, T> apply)
        {
            map = apply;
            return this;
        }

        internal override object GetPrimaryKey(object document) => primaryKey?.GetValue(document);

        internal override void SetPrimaryKey(object document, object key)
        {
            if (primaryKey != null && primaryKey.CanWrite)
                primaryKey.SetValue(document, Convert.ChangeType(key, primaryKey.PropertyType));
        }

        /// <summary>
        /// Null when no unique key is set; that null is stored as SQL NULL, and SQLite's UNIQUE
        /// constraint lets any number of NULLs coexist.
        /// </summary>
        internal override string GetUniqueKey(object document) => uniqueKey?.Invoke((T)document);

        internal override object Apply(object document, DocumentMetadata metadata)
        {
            if (map != null)
                return map((T)document, metadata);
            SetPrimaryKey(document, metadata.PrimaryKey);
            if (timestamp != null && timestamp.CanWrite)
                timestamp.SetValue(document, metadata.Timestamp);
            if (updatedUtcTime != null && updatedUtcTime.CanWrite)
                updatedUtcTime.SetValue(document, metadata.UpdatedUtcTime);
            return document;
        }

        private static PropertyInfo GetProperty(LambdaExpression expression)
        {
            // Strips the conversion node the compiler adds when the property's type differs from
            // the lambda's return type. The cast below requires the remaining body to be a
            // property access.
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return (PropertyInfo)((MemberExpression)body).Member;
        }
    }

    /// <summary>
    /// Selects documents of one type, all of them or those with the given ids.
    /// </summary>
    public sealed class DocumentQuery
    {
        /// <summary>
        /// Null Ids mean no id filter at all.
        /// </summary>
        public static readonly DocumentQuery All = new DocumentQuery(null);

        public string[] Ids { get; }

        private DocumentQuery(string[] ids)
        {
            Ids = ids;
        }

        /// <summary>
        /// Even an empty list is non-null, so GetAsync adds an id filter instead of reading every
        /// document.
        /// </summary>
        public DocumentQuery WithIds(params string[] ids) => new DocumentQuery(ids);
    }
}
