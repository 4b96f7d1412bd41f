/*
 * Abstract user control whose page load handler does nothing.
 */
using System;
using System.Web.UI;

namespace Welririx.Resources
{
	public abstract class CodeDefBlank : UserControl
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
