using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.Diagnostics;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Search;

namespace Welririx.Resources
{
	public class CodeDefinitionApplet : SearchApplet
	{
		public CodeDefinitionApplet()
		{
		}

		/// <summary>
		/// Entry point called by name from the management applet through CallChildApplet, so
		/// renaming it breaks that call; the view is built from the fields of the table identified
		/// by tableKey.
		/// </summary>
		public Result ShowAppletView( int tableKey )
		{
			Result result = Result.Success;

			// Call the base InitView to have the applet display the fields for the specified Table.
			result = InitView( "uccCodes", tableKey );

			return result;	
		}

		public override Result InitView()
		{
			Result result = Result.Success;

			// We must set the view externally for each code definition because we don't know anything about what the data of the specific code definition is.

			return result;
		}

		/// <summary>
		/// Base defaults run, then CompList is cleared, then base defaults run again; a failure at
		/// any step stops the later ones.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result = base.SetDefaultValues();

			if( result.IsSuccess )
			{
				CompList.Clear();
			}

			if( result.IsSuccess )
			{
				result = base.SetDefaultValues();
			}

			return result;
		}
	}
}
