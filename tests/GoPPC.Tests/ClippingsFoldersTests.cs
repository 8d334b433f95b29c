namespace GoPPC.Tests
{
	public class ClippingsFoldersTests
	{
		/// <summary>
		/// Clipping a post offers the folders of clippings.opml, in the outline form that
		/// FrmHome.GetClippingsFolders saves, each node's Tag being the folder id the clip goes to.
		/// </summary>
		[Fact]
		public void PickerOffersTheClippingsFolders()
		{
			string file = Path.Combine(Path.GetDirectoryName(typeof(FrmHome).Assembly.Location), "clippings.opml");
			File.WriteAllText(file, "<opml xmlns:ng=\"http://newsgator.com/schema/opml\"><body>"
				+ "<outline title=\"Clippings\" ng:id=\"0\" ng:feed=\"false\"><outline title=\"Work\" ng:id=\"12\" ng:feed=\"false\"/></outline>"
				+ "</body></opml>");
			try
			{
				using (Home home = new Home())
				using (FrmClippingsFolders picker = new FrmClippingsFolders(home.Form, false))
				{
					picker.Show();
					Assert.Equal("Clippings", picker.treeView.Nodes[0].Text);
					Assert.Equal(0, picker.treeView.Nodes[0].Tag);
					Assert.Equal("Work", picker.treeView.Nodes[0].Nodes[0].Text);
					Assert.Equal(12, picker.treeView.Nodes[0].Nodes[0].Tag);
					Assert.Same(picker.treeView.Nodes[0], picker.treeView.SelectedNode);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
