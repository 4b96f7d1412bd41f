// Stand-in for the product's framework (Welririx), the host that loads the applets and can't be
// had here: the metadata store, read from the XML file that the host names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Diagnostics;

namespace Welririx.MetaData
{
    public enum TableType { Data, CodeDefinition }

    public enum MetaDataTableStatus { Inactive, Active }

    /// <summary>
    /// Product families (ProductFamily rows), tables (Table rows) and the rows of each code table
    /// (a table of the store named by its CommonID), as System.Data reads them from one XML file.
    /// </summary>
    public static class MetaDataStore
    {
        internal static DataSet Data { get; private set; }

        public static void Open(string path)
        {
            DataSet data = new DataSet();
            data.ReadXml(path);
            Data = data;
        }

        internal static int Key(DataRow row, string column)
        {
            return Int32.Parse(Convert.ToString(row[column]));
        }
    }

    public interface IProductFamily
    {
        int ProductFamilyKey { get; set; }
        string Name { get; }
        string Owner { get; }
        string SystemLicenseValue { get; }
        TableCollection Tables { get; }
        Result LoadByKey();
    }

    public interface IProductFamilyCollection : IEnumerable
    {
        int MaxCollectionRecords { get; set; }
        int Count { get; }
        Result SetOrderBy(string column, OrderByDirection direction);
        Result Load();
        Result Load(DBOperativeCollection rules);
    }

    public interface ITable
    {
        int Key { get; set; }
        bool IsLoaded { get; }
        string CommonID { get; }
        TableType Type { get; }
        MetaDataTableStatus TableStatus { get; }
        IProductFamily ProductFamily { get; }
        Result LoadByKey();
    }

    /// <summary>
    /// A component read from one row of the store.
    /// </summary>
    public abstract class MetaDataComponent : IComponentCode
    {
        internal DataRow Row { get; set; }

        public bool IsLoaded
        {
            get { return Row != null; }
        }

        protected Result LoadRow(string table, string keyColumn, int key)
        {
            Row = MetaDataStore.Data.Tables[table].Rows.Cast<DataRow>()
                .FirstOrDefault(row => MetaDataStore.Key(row, keyColumn) == key);
            return IsLoaded ? Result.Success : Failure.Because(table + " " + key + " is not in the store");
        }

        protected string Text(string column)
        {
            return Row == null ? null : Convert.ToString(Row[column]);
        }
    }

    public class ProductFamily : MetaDataComponent, IProductFamily
    {
        private TableCollection tables;

        public int ProductFamilyKey { get; set; }

        public string Name
        {
            get { return Text("Name"); }
        }

        public string Owner
        {
            get { return Text("Owner"); }
        }

        public string SystemLicenseValue
        {
            get { return Text("SystemLicenseValue"); }
        }

        public TableCollection Tables
        {
            get { return tables ?? (tables = new TableCollection(ProductFamilyKey)); }
        }

        public Result LoadByKey()
        {
            return LoadRow("ProductFamily", "ProductFamilyKey", ProductFamilyKey);
        }
    }

    public class Table : MetaDataComponent, ITable
    {
        public int Key { get; set; }

        public string CommonID
        {
            get { return Text("CommonID"); }
        }

        public TableType Type
        {
            get { return (TableType)Enum.Parse(typeof(TableType), Text("Type")); }
        }

        public MetaDataTableStatus TableStatus
        {
            get { return (MetaDataTableStatus)Enum.Parse(typeof(MetaDataTableStatus), Text("TableStatus")); }
        }

        public IProductFamily ProductFamily
        {
            get
            {
                ProductFamily family = new ProductFamily { ProductFamilyKey = MetaDataStore.Key(Row, "ProductFamilyKey") };
                family.LoadByKey();
                return family;
            }
        }

        /// <summary>
        /// The code table's own rows: its columns are its fields.
        /// </summary>
        internal DataTable Rows
        {
            get { return MetaDataStore.Data.Tables[CommonID]; }
        }

        public Result LoadByKey()
        {
            return LoadRow("Table", "Key", Key);
        }
    }

    /// <summary>
    /// The rows of one store table as components, sorted by SetOrderBy and cut to
    /// MaxCollectionRecords (0 loads all); loaded on first use where Load was not called.
    /// </summary>
    public abstract class MetaDataCollection : IEnumerable
    {
        private readonly string table;
        private string orderBy;
        private List<object> items;

        protected MetaDataCollection(string table)
        {
            this.table = table;
            MaxCollectionRecords = 100;
        }

        public int MaxCollectionRecords { get; set; }

        public int Count
        {
            get { return items.Count; }
        }

        public Result SetOrderBy(string column, OrderByDirection direction)
        {
            orderBy = column;
            return Result.Success;
        }

        public Result Load()
        {
            return Load(new DBOperativeCollection());
        }

        public Result Load(DBOperativeCollection rules)
        {
            IEnumerable<DataRow> rows = MetaDataStore.Data.Tables[table].Rows.Cast<DataRow>()
                .Where(row => Belongs(row) && rules.All(rule => rule.Matches(row)));
            if (orderBy != null)
            {
                rows = rows.OrderBy(row => Convert.ToString(row[orderBy]), StringComparer.Ordinal);
            }
            if (MaxCollectionRecords > 0)
            {
                rows = rows.Take(MaxCollectionRecords);
            }
            items = rows.Select(Create).ToList();
            return Result.Success;
        }

        protected virtual bool Belongs(DataRow row)
        {
            return true;
        }

        protected abstract object Create(DataRow row);

        public IEnumerator GetEnumerator()
        {
            if (items == null)
            {
                Load();
            }
            return items.GetEnumerator();
        }
    }

    public class ProductFamilyCollection : MetaDataCollection, IProductFamilyCollection
    {
        public ProductFamilyCollection() : base("ProductFamily")
        {
        }

        protected override object Create(DataRow row)
        {
            return new ProductFamily { Row = row, ProductFamilyKey = MetaDataStore.Key(row, "ProductFamilyKey") };
        }
    }

    /// <summary>
    /// The tables of one product family.
    /// </summary>
    public class TableCollection : MetaDataCollection
    {
        private readonly int productFamilyKey;

        internal TableCollection(int productFamilyKey) : base("Table")
        {
            this.productFamilyKey = productFamilyKey;
        }

        protected override bool Belongs(DataRow row)
        {
            return MetaDataStore.Key(row, "ProductFamilyKey") == productFamilyKey;
        }

        protected override object Create(DataRow row)
        {
            return new Table { Row = row, Key = MetaDataStore.Key(row, "Key") };
        }
    }
}
