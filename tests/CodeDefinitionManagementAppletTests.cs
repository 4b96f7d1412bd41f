/*
 * Tests CodeDefinitionManagementApplet against a small metadata store that the static constructor
 * writes to a temporary XML file and opens once, so every test reads the same MetaDataStore.Data.
 * Each test builds a fresh applet with Load, which runs InitView and then InitialLoad by name, as
 * the host would. Act then posts a tree action node and calls one applet method by name. The
 * assertions compare the printed commands that the applet sent, or the codes in the grid sGrid,
 * with what this store should produce.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welririx.Core.Business;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Resources.Tests
{
    public class CodeDefinitionManagementAppletTests
    {
        /// <summary>
        /// Names are dotted paths, so A.B and A.B.C sit below A, and A.D shares its first segment
        /// with A but has another owner. Beta is a Data table and Gamma is Inactive. Codes and
        /// Alpha also get their own DataSet tables, whose attributes become columns, while the
        /// other CommonIDs have no rows at all. Alpha's N9 checks that a search reads only the
        /// selected table.
        /// </summary>
        private const string Store = @"<MetaData>
  <ProductFamily ProductFamilyKey='1' Name='A' Owner='Welririx' />
  <ProductFamily ProductFamilyKey='2' Name='A.B' Owner='Welririx' />
  <ProductFamily ProductFamilyKey='3' Name='A.B.C' Owner='Welririx' />
  <ProductFamily ProductFamilyKey='4' Name='A.D' Owner='Acme' />
  <ProductFamily ProductFamilyKey='5' Name='Lic' Owner='Welririx' SystemLicenseValue='L1' />
  <ProductFamily ProductFamilyKey='6' Name='Other' Owner='Acme' />
  <ProductFamily ProductFamilyKey='7' Name='Other.Pad' Owner='Acme' SystemLicenseValue='   ' />
  <ProductFamily ProductFamilyKey='8' Name='Empty' Owner='Acme' />
  <Table Key='1' ProductFamilyKey='1' CommonID='Root' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='2' ProductFamilyKey='1' CommonID='Zeta' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='3' ProductFamilyKey='1' CommonID='Alpha' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='4' ProductFamilyKey='1' CommonID='Beta' Type='Data' TableStatus='Active' />
  <Table Key='5' ProductFamilyKey='1' CommonID='Gamma' Type='CodeDefinition' TableStatus='Inactive' />
  <Table Key='6' ProductFamilyKey='3' CommonID='Deep' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='7' ProductFamilyKey='4' CommonID='Ext' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='8' ProductFamilyKey='5' CommonID='Paid' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='9' ProductFamilyKey='6' CommonID='Rates' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='10' ProductFamilyKey='6' CommonID='Codes' Type='CodeDefinition' TableStatus='Active' />
  <Table Key='11' ProductFamilyKey='7' CommonID='Pads' Type='CodeDefinition' TableStatus='Active' />
  <Codes Code='N1' Description='Nord' />
  <Codes Code='S1' Description='Sud' />
  <Codes Code='N2' Description='Nadir' />
  <Alpha Code='N9' Description='Ninth' />
</MetaData>";

        /// <summary>
        /// The store is static, so it is loaded once per test class, and no test may change it.
        /// </summary>
        static CodeDefinitionManagementAppletTests()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Store);
            MetaDataStore.Open(path);
        }

        /// <summary>
        /// InitialLoad is protected, so it can only be reached through VisualDelegate, whose lookup
        /// includes non-public methods. Calling it with no arguments finds the parameterless
        /// overload.
        /// </summary>
        private static CodeDefinitionManagementApplet Load(User user)
        {
            CodeDefinitionManagementApplet applet = new CodeDefinitionManagementApplet { CurrentUser = user };
            Assert.True(applet.InitView().IsSuccess);
            Assert.True(new VisualDelegate(applet).Call("InitialLoad").IsSuccess);
            return applet;
        }

        /// <summary>
        /// Posts the node as the tree's action node, calls the method as the client's action does,
        /// and gives what the applet sent to the page for it.
        /// </summary>
        private static List<string> Act(CodeDefinitionManagementApplet applet, string method, string nodeId)
        {
            // Clearing Sent first leaves only this action's commands in the list. The list
            // returned is Sent itself rather than a copy, so the next Act clears it too.
            applet.Page.Sent.Clear();
            applet.Page.Posted["trCodeDefManagementTree"] = new TreeSelectionState { ActionNodeId = nodeId };
            Assert.True(new VisualDelegate(applet).Call(method).IsSuccess);
            return applet.Page.Sent;
        }

        /// <summary>
        /// The Controls indexer throws when sGrid was never registered, so a standard table must
        /// have been selected before this is called.
        /// </summary>
        private static string[] GridCodes(CodeDefinitionManagementApplet applet)
        {
            return ((Grid)applet.Page.Controls["sGrid"]).Rows.Select(row => (string)row["Code"]).ToArray();
        }

        /// <summary>
        /// Both roots are added first, Agency before Welririx, and are then replaced with their
        /// children. Only A (key 1) appears under Welririx. A.B and A.B.C are not roots, and Lic
        /// needs a licence. Agency shows A (key 4) and Other, but not Other.Pad or Empty, the one
        /// family with no Table rows.
        /// </summary>
        [Fact]
        public void LoadFillsBothRootsByOwnerOncePerNameLeavingOutFamiliesWithNothingToShow()
        {
            CodeDefinitionManagementApplet applet = Load(new User());

            Assert.Equal("~/CodeDefManagementTree.aspx", applet.ViewPage);
            Assert.Equal(new[]
            {
                "CmdAddRootTreeNode trCodeDefManagementTree Agency Code Tables (AgencyCodeTables)",
                "CmdAddRootTreeNode trCodeDefManagementTree Dorveren Code Tables (WelririxCodeTables)",
                "CmdTreeReplaceNode trCodeDefManagementTree WelririxCodeTables Dorveren Code Tables (WelririxCodeTables) [A (Family_-_1)]",
                "CmdTreeReplaceNode trCodeDefManagementTree AgencyCodeTables Agency Code Tables (AgencyCodeTables) [A (Family_-_4), Other (Family_-_6)]",
            }, applet.Page.Sent);
        }

        /// <summary>
        /// The second Load uses the same User after L1 was added to its licence list, so the only
        /// change between the two runs is the purchase.
        /// </summary>
        [Fact]
        public void LicensedFamilyIsShownOnlyToAUserWhoBoughtItsLicence()
        {
            User user = new User();
            Assert.DoesNotContain(Load(user).Page.Sent, sent => sent.Contains("Lic (Family_-_5)"));

            user.GetPurchasedServerLicList().Add("L1", "L1");
            Assert.Contains(Load(user).Page.Sent, sent => sent.Contains("[A (Family_-_1), Lic (Family_-_5)]"));
        }

        /// <summary>
        /// Family 1 is reset and marked as having no more nodes before its children are added. Only
        /// the next name segment of a same-owner family follows (B, not C, and not Acme's A.D).
        /// Then come active CodeDefinition tables ordered by CommonID: Alpha (key 3) before Zeta
        /// (key 2), each closed as a leaf. Beta, Gamma and Root are left out.
        /// </summary>
        [Fact]
        public void ExpandListsNextNameSegmentsOfTheSameOwnerThenActiveCodeTablesByCommonID()
        {
            CodeDefinitionManagementApplet applet = Load(new User());
            Assert.Equal(new[]
            {
                "CmdResetNode trCodeDefManagementTree Family_-_1",
                "CmdNoMoreTreeNodes trCodeDefManagementTree Family_-_1",
                "CmdAddTreeNode trCodeDefManagementTree Family_-_1 B (Family_-_2)",
                "CmdAddTreeNode trCodeDefManagementTree Family_-_1 Alpha (Table_-_3)",
                "CmdNoMoreTreeNodes trCodeDefManagementTree Table_-_3",
                "CmdAddTreeNode trCodeDefManagementTree Family_-_1 Zeta (Table_-_2)",
                "CmdNoMoreTreeNodes trCodeDefManagementTree Table_-_2",
            }, Act(applet, "LoadChildNodes", "Family_-_1"));

            // A family that is no longer in the store fails to load, and the expand says so.
            applet.Page.Posted["trCodeDefManagementTree"] = new TreeSelectionState { ActionNodeId = "Family_-_99" };
            // Act would assert success, so the call is made directly here to see the failure for a
            // family key that has no row.
            Assert.True(new VisualDelegate(applet).Call("LoadChildNodes").HasFailed);
        }

        [Fact]
        public void ExpandListsASubFamilyWhoseLicenceValueIsOnlySpaces()
        {
            // Other.Pad's SystemLicenseValue is only spaces, yet a user with no licences still
            // sees it.
            Assert.Contains("CmdAddTreeNode trCodeDefManagementTree Family_-_6 Pad (Family_-_7)", Act(Load(new User()), "LoadChildNodes", "Family_-_6"));
        }

        [Fact]
        public void SelectingAStandardTableOpensItsSearchViewAndEnablesTheButtons()
        {
            CodeDefinitionManagementApplet applet = Load(new User());

            // Table 10 is Codes, which has no component class in this document. The view text
            // comes from SearchApplet.InitView and lists the DataSet columns Code and Description.
            Assert.Equal(new[]
            {
                "SwapView uccCodes search view of Codes: Code, Description",
                "CmdSetInternalButtonDisabled btnSearch False",
                "CmdSetInternalButtonDisabled btnClear False",
                "CmdSetInternalButtonDisabled btnPrint False",
            }, Act(applet, "DisplayNodeGrid", "Table_-_10"));
            // SearchApplet.InitView registers the grid with the rule OpenRecord, so null here
            // expects that rule to have been taken off after the view is set up.
            Assert.Null(((Grid)applet.Page.Controls["sGrid"]).OnDoubleClickRuleId);
        }

        [Fact]
        public void SelectingANonStandardTableOrAnotherNodeShowsTheBlankViewAndATableKeyOfOneNothing()
        {
            string[] blank =
            {
                "SwapView uccCodes ~/CodeDefBlank.ascx",
                "CmdSetInternalButtonDisabled btnSearch True",
                "CmdSetInternalButtonDisabled btnClear True",
                "CmdSetInternalButtonDisabled btnPrint True",
            };
            CodeDefinitionManagementApplet applet = Load(new User());

            // Table 9 is Rates, whose class Acme.Other.Rates below is marked
            // IsStandardCodeDefinition = false. It gets the blank view plus a message, while the
            // family node on the next line gets only the blank view.
            Assert.Equal(blank.Concat(new[] { "MessageBox The selected code table is not a standard code definition." }), Act(applet, "DisplayNodeGrid", "Table_-_9"));
            Assert.Equal(blank, Act(applet, "DisplayNodeGrid", "Family_-_6"));
            // Root, table key 1, is expected to send nothing at all, not even the blank view.
            Assert.Empty(Act(applet, "DisplayNodeGrid", "Table_-_1"));
        }

        [Fact]
        public void SearchShowsTheSelectedTablesRowsThatMatchTheTypedFields()
        {
            CodeDefinitionManagementApplet applet = Load(new User());
            Act(applet, "DisplayNodeGrid", "Table_-_10");
            // With Like, N% matches N1 and N2 but not S1. Description is not posted, so it adds no
            // rule.
            applet.Page.Posted["Code"] = "N%";

            Assert.True(new VisualDelegate(applet).Call("PerformSearch").IsSuccess);
            // The rows keep store order, and Alpha's N9 is absent because only the Codes table is
            // searched.
            Assert.Equal(new[] { "N1", "N2" }, GridCodes(applet));
        }

        [Fact]
        public void ClearEmptiesTheGrid()
        {
            CodeDefinitionManagementApplet applet = Load(new User());
            Act(applet, "DisplayNodeGrid", "Table_-_10");
            // With nothing posted, no rule is made, so all three Codes rows are found.
            Assert.True(new VisualDelegate(applet).Call("PerformSearch").IsSuccess);
            Assert.Equal(3, GridCodes(applet).Length);

            Assert.True(new VisualDelegate(applet).Call("ClearForm").IsSuccess);
            // The base SetDefaultValues shows CompList as it stands, which would still be three
            // rows. An empty grid therefore expects CompList itself to be emptied by the clear.
            Assert.Empty(GridCodes(applet));
        }
    }
}

namespace Acme.Other
{
    /// <summary>
    /// The component class of the table Rates in family Other of owner Acme.
    /// </summary>
    [Welririx.Core.Business.CodeDefinition(IsStandardCodeDefinition = false)]
    public class Rates : Welririx.Core.Business.IComponentCode
    {
    }
}
