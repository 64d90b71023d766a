/*
 * Checks that frmRestoreDB's load handler puts exactly one panel in contentPanel, and that its
 * type follows the provider: AccessRestoreDataBase for OLEDB, RestoreDataBase for SQLCLIENT.
 */
using System.Windows.Forms;
using TORVEVIA.CommonComponents.XBackup;
using Xunit;

namespace Backend.Tests
{
	public class RestoreScreenTests
	{
		[Theory]
		[InlineData("OLEDB", typeof(AccessRestoreDataBase))]
		[InlineData("SQLCLIENT", typeof(RestoreDataBase))]
		public void FrmRestoreDBPicksItsPanelByTheProvider(string provider, System.Type panel)
		{
			Screens.UsePlatform(provider);
			using (frmRestoreDB form = new frmRestoreDB())
			{
				// The load runs inside Answering so that a message box it opens is closed with OK
				// and does not block the test.
				Screens.Answering(DialogResult.OK, delegate { Screens.Call(form, "frmRestoreDB_Load", null, System.EventArgs.Empty); });
				Panel content = Screens.Field<Panel>(form, "contentPanel");
				Assert.Single(content.Controls);
				Assert.IsType(panel, content.Controls[0]);
			}
		}
	}
}
