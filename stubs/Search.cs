// Stand-in for the product's framework (Welririx), the host that loads the applets and can't be
// had here: the search applet over one code table.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
    /// <summary>
    /// Searches one code table: its search view has a field for each of the table's columns, and
    /// the grid "sGrid" shows the rows found.
    /// </summary>
    public abstract class SearchApplet : VisualApplet
    {
        private readonly Table table = new Table();

        protected readonly List<DataRow> CompList = new List<DataRow>();

        private IEnumerable<string> Fields
        {
            get { return table.Rows.Columns.Cast<DataColumn>().Select(column => column.ColumnName); }
        }

        /// <summary>
        /// Loads the table, swaps the container to its search view and registers the grid.
        /// </summary>
        protected Result InitView(string containerId, int tableKey)
        {
            table.Key = tableKey;
            Result result = table.LoadByKey();
            if (result.IsSuccess)
            {
                result += SwapView(containerId, "search view of " + table.CommonID + ": " + string.Join(", ", Fields));
                Page.Controls["sGrid"] = new Grid("sGrid", "OpenRecord");
            }
            return result;
        }

        /// <summary>
        /// CompList and the grid get the rows that match, by Like, every field that was typed in.
        /// </summary>
        public Result PerformSearch()
        {
            DBOperativeCollection rules = new DBOperativeCollection();
            foreach (string field in Fields)
            {
                string value = GetControlValue(field) as string;
                if (!string.IsNullOrEmpty(value))
                {
                    rules.Add(new IDOperativeByCommonID("MetaData", table.CommonID + "." + field, ComparisonOperator.Like, value));
                }
            }
            CompList.Clear();
            CompList.AddRange(table.Rows.Rows.Cast<DataRow>().Where(row => rules.All(rule => rule.Matches(row))));
            return ShowCompList();
        }

        public Result ClearForm()
        {
            return SetDefaultValues();
        }

        /// <summary>
        /// Empties the fields and shows CompList in the grid.
        /// </summary>
        protected virtual Result SetDefaultValues()
        {
            foreach (string field in Fields)
            {
                Page.Posted.Remove(field);
            }
            return ShowCompList();
        }

        private Result ShowCompList()
        {
            ((Grid)FindControl("sGrid")).Rows = new List<DataRow>(CompList);
            return Result.Success;
        }
    }
}
