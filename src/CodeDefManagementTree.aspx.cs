using System;

namespace Welririx.Resources
{
	public class CodeDefManagementTree : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar nbCodeDefManager;
		protected Welririx.UI.Web.Controls.Tree trCodeDefManagementTree;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox2;
		protected Welririx.UI.Web.Controls.Splitter Splitter1;
		protected Welririx.UI.Web.Controls.UserControlContainer uccCodes;

		private void Page_Load(object sender, System.EventArgs e)
		{}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must run before base.OnInit so the header title and the Load handler
		/// are set before initialization continues.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.HeaderTitle = "Process Manager";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
