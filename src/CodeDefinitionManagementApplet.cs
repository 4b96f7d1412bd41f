/*
 * Builds a tree of code definition tables grouped by product family, and switches the grid view
 * when a tree node is chosen. InitialLoad registers the child CodeDefinitionApplet and adds the
 * agency and vendor root nodes. It then replaces both roots with copies filled with the top-level
 * product families the user is licensed for. Node IDs are a prefix plus a numeric key, separated
 * by "_-_". LoadChildNodes expands family nodes by parsing that key, and DisplayNodeGrid parses
 * table node keys to show either the child applet's grid or a blank view. Every tree change is
 * sent to the page as a command object through Page.AddCommand, and search and clear are forwarded
 * to the child applet found by its moniker.
 */
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System;
using System.Collections;

namespace Welririx.Resources
{
    public class CodeDefinitionManagementApplet : VisualApplet
    {
        /// <summary>
        /// ID of the tree control; every tree command and both GetControlValue reads target it.
        /// </summary>
        private const string CodeDefManagementTreeID = "trCodeDefManagementTree";
        /// <summary>
        /// These root IDs are used both when the roots are added and when CmdTreeReplaceNode looks
        /// them up, so both steps must use the same constants.
        /// </summary>
        private const string CodeDefRootNodeID_Welririx = "WelririxCodeTables";
        private const string CodeDefRootNodeID_Agency = "AgencyCodeTables";
        /// <summary>
        /// The root texts are only defaults: they are passed by reference to LoadLocalString, which
        /// can overwrite them with a localized string.
        /// </summary>
        private const string CodeDefRootNodeText_Welririx = "Dorveren Code Tables";
        private const string CodeDefRootNodeText_Agency = "Agency Code Tables";

        //Node ID prefixes matching prefixes in the service class.
        private const string ProductFamilyNodePrefix = "Family_-_";
        /// <summary>
        /// The key is parsed from the first "_-_" in an ID. Each prefix ends with that separator,
        /// so "Table_-_42" gives start 8 and key 42.
        /// </summary>
        private const string CodeDefNodePrefix = "CodeDefData_-_";
        private const string TableNodePrefix = "Table_-_";

        /// <summary>
        /// Class names passed to ServerApplication.NewComponent to create the product family
        /// components.
        /// </summary>
        private const string ProductFamilyCollectionClass = "Welririx.MetaData.ProductFamilyCollection";
        private const string ProductFamilyClass = "Welririx.MetaData.ProductFamily";

        private const string TableClass = "Welririx.MetaData.Table";
        /// <summary>
        /// Moniker used by AddChildApplet when the child is registered, and by FindChild when calls
        /// are forwarded to it.
        /// </summary>
        private const string CodeDefinitionAppletMoniker = "Welririx.Resources.CodeDefinitionApplet";

        public CodeDefinitionManagementApplet()
        {
        }
        
        /// <summary>
        /// Tree page under PagePath; InitView opens it as this applet's view.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/CodeDefManagementTree.aspx";
            }
        }
        
        public override Result InitView()
        {
            return SetViewPage(PageUrl);
        }

        /// <summary>
        /// Runs the base load first, and does the rest only if that load succeeds. Later steps in
        /// the block still run after one of them fails; their results are combined into result.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result = base.InitialLoad();

            if (result.IsSuccess)
            {                
                // The child applet is registered here so that ShowGridView, PerformSearch and
                // ClearForm can find it later by its moniker.
                result += AddChildApplet(CodeDefinitionAppletMoniker, null, null, null);
                
                // The agency root is added first and the vendor root second. Both must exist
                // before PopulateProductFamiliesRootNode, because that method replaces them by ID.
                string rootNodeText = CodeDefRootNodeText_Agency;
                result += base.LoadLocalString(ref rootNodeText, "AgencyCodeText", new string[0]);
                result += Page.AddCommand(new CmdAddRootTreeNode(CodeDefManagementTreeID, BuildCodeTablesRootNode(CodeDefRootNodeID_Agency, rootNodeText)));        
                
                rootNodeText = CodeDefRootNodeText_Welririx;
                result += base.LoadLocalString(ref rootNodeText, "WelririxCodeText", new string[0]);
                result += Page.AddCommand(new CmdAddRootTreeNode(CodeDefManagementTreeID, BuildCodeTablesRootNode(CodeDefRootNodeID_Welririx, rootNodeText)));                                

                // Fills the two roots just added with product family nodes.
                result += PopulateProductFamiliesRootNode();
            }

            return result;
        }

        /// <summary>
        /// Root nodes have no icon and are flagged to sort their children by text.
        /// </summary>
        private TreeNodeWeb BuildCodeTablesRootNode(string sPFRootNodeID, string sPFRootNodeText)
        {
            TreeNodeWeb productFamRootNode = new TreeNodeWeb(sPFRootNodeID, sPFRootNodeText);
            productFamRootNode.IconUrl = "none";
            productFamRootNode.IsSortedByText = true;
            return productFamRootNode;
        }

        /// <summary>
        /// Only product family nodes load children on demand. Table and root IDs return success
        /// with no tree change.
        /// </summary>
        private Result PopulateChildNodes(string nodeId)
        {
            Result result = Result.Success;

            if (nodeId.StartsWith(ProductFamilyNodePrefix))
            {
                result += PopulateProductFamilyNode(nodeId);
            }

            return result;
        }

        //Method to populate the root node with product families.
        private Result PopulateProductFamiliesRootNode()
        {
            // Loads every product family ordered by name, with the record cap set to 0. It builds
            // new root nodes in memory, attaches family nodes to them, and sends them to replace
            // the roots added by InitialLoad.
            Result result = Result.Success;

            // These stay null if an earlier step fails. The replace commands are guarded by
            // IsSuccess, so they are not sent in that case.
            TreeNodeWeb welririxProductFamRootNode = null;
            TreeNodeWeb agencyProductFamRootNode = null;

            //Get a collection of product families.
            IProductFamilyCollection productFamCollection = (IProductFamilyCollection)ServerApplication.NewComponent(ProductFamilyCollectionClass, null, this.CurrentUser);
            result += productFamCollection.SetOrderBy("Name", OrderByDirection.Ascending);
            productFamCollection.MaxCollectionRecords = 0;
            result += productFamCollection.Load();

            if (result.IsSuccess)
            {
                //Build the Welririx Code Tables node
                string rootNodeText = CodeDefRootNodeText_Welririx;
                result += base.LoadLocalString(ref rootNodeText, "WelririxCodeText", new string[0]);
                welririxProductFamRootNode = BuildCodeTablesRootNode(CodeDefRootNodeID_Welririx, rootNodeText);
            }

            if (result.IsSuccess)
            {
                //Build the Agency Code Tabls node
                string rootNodeText = CodeDefRootNodeText_Agency;
                result += base.LoadLocalString(ref rootNodeText, "AgencyCodeText", new string[0]);
                agencyProductFamRootNode = BuildCodeTablesRootNode(CodeDefRootNodeID_Agency, rootNodeText);
            }

            if (result.IsSuccess)
            {                
                // Purchased licenses, checked by license value for each family.
                Hashtable purchasedLicences = CurrentUser.GetPurchasedServerLicList();
                
                //Loop through the product families and add them to the tree.
                foreach (IProductFamily productFamily in productFamCollection)
                {
                    // A family is listed if the user holds its license or if its license value is
                    // blank or whitespace.
                    if (purchasedLicences.Contains(productFamily.SystemLicenseValue) || productFamily.SystemLicenseValue.Trim().Length == 0)
                    {
                        bool skip = false;
                        // The name is cut at the first dot, so "Finance.Payroll" shows as
                        // "Finance". Sub-families collapse into their top-level name, and their
                        // children load when that node is expanded.
                        string name = productFamily.Name;                        
                        if (name.IndexOf(".") != -1)
                        {
                            name = name.Substring(0, name.IndexOf("."));
                        }

                        // Families owned by "Welririx" go under the vendor root, and all others go
                        // under the agency root.
                        if (productFamily.Owner.Equals("Welririx"))
                        {
                            //Skip the product family if it's owner is Welririx and it has no code definition children.
                            skip = !ShouldProductFamilyBeShown(productFamily);

                            //Check whether there is another product family node with the same display text. 
                            for (int i = 0; i != welririxProductFamRootNode.Children.Count && !skip; i++)
                            {
                                // Families are read in name order, so the first family with a
                                // given top-level text that passes the checks supplies the node
                                // key. Later families with the same text are skipped.
                                if (name == welririxProductFamRootNode.Children[i].DisplayText)
                                {
                                    skip = true;
                                }
                            }
                            if (!skip)
                            {
                                // The family key is embedded in the node ID;
                                // PopulateProductFamilyNode parses it back out when the node is
                                // expanded.
                                string nodeId = ProductFamilyNodePrefix + productFamily.ProductFamilyKey;
                                TreeNodeWeb productFamilyNode = new TreeNodeWeb(nodeId, name);
                                productFamilyNode.IconUrl = "none";
                                welririxProductFamRootNode.Children.Add(productFamilyNode);
                            }
                        }
                        else
                        {
                            //Skip the product family if it has no code definition children.
                            skip = !ShouldProductFamilyBeShown(productFamily);

                            //Check whether there is another product family node with the same display text. 
                            for (int i = 0; i != agencyProductFamRootNode.Children.Count && !skip; i++)
                            {
                                if (name == agencyProductFamRootNode.Children[i].DisplayText)
                                {
                                    skip = true;
                                }
                            }
                            if (!skip)
                            {
                                string nodeId = ProductFamilyNodePrefix + productFamily.ProductFamilyKey;
                                TreeNodeWeb productFamilyNode = new TreeNodeWeb(nodeId, name);
                                productFamilyNode.IconUrl = "none";
                                agencyProductFamRootNode.Children.Add(productFamilyNode);
                            }
                        }
                    }
                }
            }
            
            if (result.IsSuccess)
            {                                
                // Replaces the placeholder roots with the filled copies. The vendor root is
                // replaced first, then the agency root.
                result += Page.AddCommand(new CmdTreeReplaceNode(CodeDefManagementTreeID, CodeDefRootNodeID_Welririx, welririxProductFamRootNode));
            }
            
            if (result.IsSuccess)
            {
                result += Page.AddCommand(new CmdTreeReplaceNode(CodeDefManagementTreeID, CodeDefRootNodeID_Agency, agencyProductFamRootNode));
            }

            return result;
        }

        //Generate the product family node for the tree
        protected Result PopulateProductFamilyNode(string productFamilyNodeId)
        {
            // Expands one family node. It adds one node for each distinct next-level sub-family
            // name, then one leaf for each active code definition table the family owns.
            Result result = Result.Success;

            // The node is reset and flagged with CmdNoMoreTreeNodes before any child is added to
            // it.
            result += Page.AddCommand(new CmdResetNode(CodeDefManagementTreeID, productFamilyNodeId));
            result += Page.AddCommand(new CmdNoMoreTreeNodes(CodeDefManagementTreeID, productFamilyNodeId));

            //Extract id of the product family.
            int start = productFamilyNodeId.IndexOf("_-_") + "_-_".Length;
            // Example: "Family_-_17" gives start 9 and key 17. A non-numeric key makes Int32.Parse
            // throw.
            int productFamilyId = Int32.Parse(productFamilyNodeId.Substring(start, productFamilyNodeId.Length - start));

            IProductFamily currentProductFamily = (IProductFamily)ServerApplication.NewComponent(ProductFamilyClass, null, this.CurrentUser);
            if (currentProductFamily != null)
            {
                currentProductFamily.ProductFamilyKey = productFamilyId;
                result += currentProductFamily.LoadByKey();

                // All families are loaded again and filtered in the loop below by name prefix and
                // owner.
                IProductFamilyCollection subProductFamilies = (IProductFamilyCollection)ServerApplication.NewComponent(ProductFamilyCollectionClass, null, this.CurrentUser);
                result += subProductFamilies.SetOrderBy("Name", OrderByDirection.Ascending);
                subProductFamilies.MaxCollectionRecords = 0;
                result += subProductFamilies.Load();
                string currentProductFamilyName = currentProductFamily.Name;

                // Tracks the display names added during this expansion, so that several deeper
                // families sharing one next-level name produce a single node.
                ArrayList encounteredNames = new ArrayList();
                Hashtable purchasedLicences = CurrentUser.GetPurchasedServerLicList();

                foreach (IProductFamily testProductFamily in subProductFamilies)
                {                    
                    if (purchasedLicences.Contains(testProductFamily.SystemLicenseValue) || testProductFamily.SystemLicenseValue.Trim().Length == 0)
                    {
                        // The dot after the current name excludes look-alikes: under "Finance",
                        // the family "FinanceX" is skipped. The owner must also match the expanded
                        // family's owner.
                        if (testProductFamily.Name.StartsWith(currentProductFamilyName + ".") && currentProductFamily.Owner == testProductFamily.Owner)
                        {
                            bool nameWasEncountered = false;
                            // The current name and its dot are removed, then the text is cut at
                            // the next dot. Example: under "Finance", "Finance.Payroll.Tax"
                            // displays as "Payroll".
                            string displayNameForControl = testProductFamily.Name.Substring(currentProductFamilyName.Length + 1);
                            if (displayNameForControl.IndexOf(".") != -1)
                            {
                                displayNameForControl = displayNameForControl.Substring(0, displayNameForControl.IndexOf("."));
                            }

                            //check if we've seen a family of with that name already.
                            for (int i = 0; i != encounteredNames.Count && !nameWasEncountered; i++)
                            {
                                if (displayNameForControl == (string)encounteredNames[i])
                                {
                                    nameWasEncountered = true;
                                }
                            }

                            if (!nameWasEncountered)
                            {
                                encounteredNames.Add(displayNameForControl);
                                string nodeId = ProductFamilyNodePrefix + testProductFamily.ProductFamilyKey;
                                TreeNodeWeb productFamilyNodeWeb = new TreeNodeWeb(nodeId, displayNameForControl);
                                productFamilyNodeWeb.IconUrl = "none";
                                result += Page.AddCommand(new CmdAddTreeNode(CodeDefManagementTreeID, productFamilyNodeId, productFamilyNodeWeb));
                            }
                        }
                    }
                }

                //Add in the lowest-level code definition table nodes.
                result += currentProductFamily.Tables.SetOrderBy("CommonID", OrderByDirection.Ascending);
                // Tables use the same filter as ShouldProductFamilyBeShown: key other than 1, code
                // definition type, and active status.
                currentProductFamily.Tables.MaxCollectionRecords = 0;

                foreach (ITable currentTable in currentProductFamily.Tables)
                {
                    if (currentTable.Key != 1 && currentTable.Type == TableType.CodeDefinition && currentTable.TableStatus == MetaDataTableStatus.Active)
                    {
                        // The table key is embedded in the node ID for DisplayNodeGrid to parse.
                        string nodeId = TableNodePrefix + currentTable.Key;
                        string displayNameForControl = currentTable.CommonID;
                        TreeNodeWeb tableNode = new TreeNodeWeb(nodeId, displayNameForControl);
                        tableNode.IconUrl = "none";
                        result += Page.AddCommand(new CmdAddTreeNode(CodeDefManagementTreeID, productFamilyNodeId, tableNode));                        
                        // Table nodes are flagged with CmdNoMoreTreeNodes right after being added.
                        result += Page.AddCommand(new CmdNoMoreTreeNodes(CodeDefManagementTreeID, nodeId));       
                    }
                }
            }

            return result;
        }

        //Called when the selected node changes.
        public Result LoadChildNodes()
        {
            Result result = Result.Success;

            // If the control value is not a TreeSelectionState, the cast gives null and nothing
            // happens.
            TreeSelectionState treeState = GetControlValue(CodeDefManagementTreeID) as TreeSelectionState;

            if (treeState != null)
            {
                string id = treeState.ActionNodeId;

                // The action node is the one being expanded; only family IDs add children.
                result = PopulateChildNodes(id);
            }

            return result;
        }

        /// <summary>
        /// Shows the grid for a selected standard table node. Any other selected node gets the
        /// blank view with the search, clear and print buttons disabled.
        /// </summary>
        public Result DisplayNodeGrid()
        {
            Result result = Result.Success;

            TreeSelectionState treeState = GetControlValue(CodeDefManagementTreeID) as TreeSelectionState;

            if (treeState != null)
            {
                string id = treeState.ActionNodeId;

                if (id != null)
                {
                    if (id.StartsWith(TableNodePrefix))
                    {
                        //Extract the table key

                        int start = id.IndexOf("_-_") + "_-_".Length;
                        int iKey = Int32.Parse(id.Substring(start, id.Length - start));

                        // Table keys of 1 or less take no action, so the current view and buttons
                        // are left unchanged.
                        if (iKey > 1) //Only if we chose a table and not the root node.
                        {
                            bool isStandardCodeDefinition;
                            result += CheckCodeDefinitionIsStandard(iKey, out isStandardCodeDefinition);
                            if (isStandardCodeDefinition)
                            {
                                // The child applet shows the fields for this table in the uccCodes
                                // container.
                                result += ShowGridView(iKey);

                                if (result.IsSuccess)
                                {
                                    // Clears the grid's double-click rule, but only if showing the
                                    // grid succeeded.
                                    Grid grid = FindControl("sGrid") as Grid;
                                    grid.OnDoubleClickRuleId = null;
                                }

                                //Enable buttons
                                result += DisableButtons(false);
                            }
                            else
                            {
                                // A non-standard table gets the blank view, disabled buttons and a
                                // localized message box instead of a grid.
                                result += SwapView("uccCodes", PagePath + "/CodeDefBlank.ascx");
                                //Disable buttons
                                result += DisableButtons(true);

                                string nonStdMsg = LoadLocalString("NonStandardCodeSelected", new string[0]);
                                result += OpenMessageBox(nonStdMsg);
                            }
                        }
                    }

                    else
                    {
                        result += SwapView("uccCodes", PagePath + "/CodeDefBlank.ascx");

                        //Disable buttons
                        result += DisableButtons(true);
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// If no child with the moniker is found, nothing is called and success is returned.
        /// </summary>
        private Result ShowGridView(int tableKey)
        {
            Result result = Result.Success;

            VisualDelegate child = FindChild(CodeDefinitionAppletMoniker);
            if (child != null)
            {
                result += CallChildApplet(child, "ShowAppletView", new object[1] { tableKey });
            }

            return result;
        }

        /// <summary>
        /// Reports false only when the table loads, its code component resolves to an
        /// IComponentCode, and that type has a CodeDefinitionAttribute whose
        /// IsStandardCodeDefinition is false. Every other path leaves it true.
        /// </summary>
        private Result CheckCodeDefinitionIsStandard(int tableKey, out bool isStandardCodeDefinition)
        {
            Result result = Result.Success;

            isStandardCodeDefinition = true;

            ITable table = ServerApplication.NewComponent<ITable>();
            table.Key = tableKey;
            result += table.LoadByKey();

            if (result.IsSuccess && table.IsLoaded)
            {
                // Class name built as Owner.FamilyName.CommonID. Example: owner "Welririx", family
                // "Finance" and table "Status" give "Welririx.Finance.Status".
                string codeDefClassName = string.Format("{0}.{1}.{2}", table.ProductFamily.Owner, table.ProductFamily.Name, table.CommonID);

                IComponentCode codeDef = ServerApplication.NewComponent(codeDefClassName, CurrentUser) as IComponentCode;
                if (codeDef != null)
                {
                    CodeDefinitionAttribute codeDefAttribute =
                        MethodSet.GetTypeAttribute<CodeDefinitionAttribute>(codeDef.GetType(), true);

                    if (codeDefAttribute != null && !codeDefAttribute.IsStandardCodeDefinition)
                    {
                        isStandardCodeDefinition = false;
                    }
                }
            }

            return result;
        }

        //The disabled boolean determines whether to enable or disable buttons.
        private Result DisableButtons(bool bDisable)
        {
            // The search, clear and print buttons always get the same disabled state.
            Result result = Result.Success;
            result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", bDisable));
            result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnClear", bDisable));
            result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnPrint", bDisable));
            return result;
        }
        
        //Check whether the product family has active code definition tables or sub-product families.
        private bool ShouldProductFamilyBeShown(IProductFamily productFamily)
        {
            // True if the family owns an active code definition table other than key 1. Otherwise
            // true if any family name starts with this name plus a dot. Unlike the rest of this
            // class, a failed load here throws instead of returning a Result.
            bool bhasCodeDefTable = false;
            productFamily.Tables.MaxCollectionRecords = 0;
            foreach (ITable table in productFamily.Tables)
            {
                if (table.Key != 1 && table.Type == TableType.CodeDefinition && table.TableStatus == MetaDataTableStatus.Active)
                {
                    bhasCodeDefTable = true;
                    break;
                }
            }

            if (!bhasCodeDefTable)
            {
                IProductFamilyCollection productFamilies = NewComponent<IProductFamilyCollection>();
                DBOperativeCollection rules = new DBOperativeCollection();
                // The LIKE pattern "Finance.%" matches descendants at any depth, whatever their
                // license, owner or tables.
                rules.Add(new IDOperativeByCommonID("MetaData", "ProductFamily.Name", ComparisonOperator.Like, productFamily.Name + ".%"));

                if (productFamilies.Load(rules).HasFailed)
                {
                    throw new Exception("Unexpected exception while attempting to load a product family child list");
                }

                if (productFamilies.Count > 0)
                {
                    bhasCodeDefTable = true;
                }
            }
            
            return bhasCodeDefTable;
        }

        /// <summary>
        /// Forwards the search to the child applet by method name; the child's result replaces
        /// result.
        /// </summary>
        public Result PerformSearch()
        {
            Result result = Result.Success;

            VisualDelegate child = this.FindChild(CodeDefinitionAppletMoniker);

            result = this.CallChildApplet(child, "PerformSearch");

            return result;
        }

        /// <summary>
        /// Forwards the clear to the child applet in the same way.
        /// </summary>
        public Result ClearForm()
        {
            Result result = Result.Success;

            VisualDelegate child = this.FindChild(CodeDefinitionAppletMoniker);

            result = this.CallChildApplet(child, "ClearForm");

            return result;
        }
    }
}
