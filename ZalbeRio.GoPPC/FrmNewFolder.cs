/*
 * Collects a folder name in a modal dialog, creates that folder under the path supplied by the
 * parent directory picker, and hands a tree node for it back to that picker. The Done and Cancel
 * menu items only set DialogResult. The creation work happens in the Closing handler, which keeps
 * the form open if creation fails. Load and Resize track screen orientation and stretch labels and
 * text boxes to the client width, while the focus handlers move focus to the name box and switch
 * the soft input panel on and off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalbeRio.GoPPC.Utils;
using ZalbeRio.GoPPC.Controls;
using System.ComponentModel;
using Microsoft.WindowsCE.Forms;
using System.IO;

namespace ZalbeRio.GoPPC
{
  public class FrmNewFolder : System.Windows.Forms.Form
	{
    /// <summary>
    /// Set on Load and compared on each Resize, so the form only relayouts when the screen switches
    /// between portrait and landscape.
    /// </summary>
    private Globals.ScreenOrientation currentOrientation;
    private FrmDirectoryPicker parentForm;

    private System.Windows.Forms.Panel pnlHeading;
    private System.Windows.Forms.Label lblHeading;
    private System.Windows.Forms.MenuItem mnuDone;
    private System.Windows.Forms.MenuItem mnuCancel;
    private System.Windows.Forms.TextBox txtNewFolder;
    private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
    private System.Windows.Forms.MainMenu mainMenu;

    /// <summary>
    /// Parent directory the new folder is created in, supplied by the constructor.
    /// </summary>
    private string path = string.Empty;

    #region Constructor
    public FrmNewFolder(FrmDirectoryPicker parentForm, string path)
		{
			InitializeComponent();
      this.parentForm = parentForm;
      this.path = path;
		}

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion

    #region Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.mainMenu = new System.Windows.Forms.MainMenu();
      this.mnuDone = new System.Windows.Forms.MenuItem();
      this.mnuCancel = new System.Windows.Forms.MenuItem();
      this.pnlHeading = new System.Windows.Forms.Panel();
      this.lblHeading = new System.Windows.Forms.Label();
      this.txtNewFolder = new System.Windows.Forms.TextBox();
      this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
      this.SuspendLayout();
      // 
      // mainMenu
      // 
      this.mainMenu.MenuItems.Add(this.mnuDone);
      this.mainMenu.MenuItems.Add(this.mnuCancel);
      // 
      // mnuDone
      // 
      this.mnuDone.Text = "Done";
      this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
      // 
      // mnuCancel
      // 
      this.mnuCancel.Text = "Cancel";
      this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
      // 
      // pnlHeading
      // 
      this.pnlHeading.BackColor = System.Drawing.Color.Black;
      this.pnlHeading.Location = new System.Drawing.Point(0, 24);
      this.pnlHeading.Name = "pnlHeading";
      this.pnlHeading.Size = new System.Drawing.Size(240, 1);
      // 
      // lblHeading
      // 
      this.lblHeading.ForeColor = System.Drawing.SystemColors.Highlight;
      this.lblHeading.Location = new System.Drawing.Point(4, 4);
      this.lblHeading.Name = "lblHeading";
      this.lblHeading.Size = new System.Drawing.Size(144, 20);
      this.lblHeading.Text = "New Folder";
      // 
      // txtNewFolder
      // 
      this.txtNewFolder.Location = new System.Drawing.Point(4, 44);
      this.txtNewFolder.Name = "txtNewFolder";
      this.txtNewFolder.Size = new System.Drawing.Size(233, 21);
      this.txtNewFolder.TabIndex = 0;
      this.txtNewFolder.LostFocus += new System.EventHandler(this.txtNewFolder_LostFocus);
      this.txtNewFolder.GotFocus += new System.EventHandler(this.txtNewFolder_GotFocus);
      // 
      // FrmNewFolder
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Controls.Add(this.txtNewFolder);
      this.Controls.Add(this.pnlHeading);
      this.Controls.Add(this.lblHeading);
      this.Menu = this.mainMenu;
      this.Name = "FrmNewFolder";
      this.Text = "NewsGator Go!";
      this.Resize += new System.EventHandler(this.FrmNewFolder_Resize);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmNewFolder_Closing);
      this.GotFocus += new System.EventHandler(this.FrmNewFolder_GotFocus);
      this.Load += new System.EventHandler(this.FrmNewFolder_Load);
      this.ResumeLayout(false);

    }
    #endregion

    #region Screen event handlers
    private void mnuDone_Click(object sender, System.EventArgs e)
    {
      // On a modal form, setting DialogResult closes it and triggers FrmNewFolder_Closing. A name
      // of spaces alone counts as empty.
      if (txtNewFolder.Text.Trim().Length > 0)
      {
        DialogResult = DialogResult.OK;
      }
      else
      {
        DialogResult = DialogResult.Cancel;
      }
    }

    private void mnuCancel_Click(object sender, System.EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Runs on any close, not only after Done, so creation is attempted whenever the result is
    /// anything other than Cancel.
    /// </summary>
    private void FrmNewFolder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (DialogResult != DialogResult.Cancel)
      {
        try
        {
          // The trimmed name is appended to the parent path, e.g. "\Storage Card" plus " Feeds "
          // gives "\Storage Card\Feeds"; the root "\" plus "Feeds" gives "\Feeds".
          string newPath = path.TrimEnd('\\') + "\\" + txtNewFolder.Text.Trim();
          Directory.CreateDirectory(newPath);
          TreeNode node = new TreeNode();
          node.Text = txtNewFolder.Text.Trim();
          node.Tag = newPath;
          string resultMsg = "Folder " + newPath + " has been created.";
          MessageBox.Show(resultMsg, "Storage Location",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
          // The node's Text is the bare folder name and its Tag is the full path, so the picker
          // can show one and use the other.
          this.parentForm.SetNewNode(node);
        }
        catch (Exception ex)
        {
          string errMsg = "Could not create new folder:\r\n\r\n" + ex.Message;
          MessageBox.Show(errMsg, "Storage Location",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
          // Cancelling the close keeps the dialog open so the user can correct the name and try
          // again.
          e.Cancel = true;
        }
      }
    }

    private void FrmNewFolder_Resize(object sender, EventArgs e)
    {
      try
      {
        Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
        Rectangle res = Screen.PrimaryScreen.Bounds;
        // A square screen, where width equals height, counts as portrait.
        if (res.Width > Screen.PrimaryScreen.Bounds.Height)
        {
          newOrientation = Globals.ScreenOrientation.Landscape;
        }
        // Relayout is skipped when the orientation is unchanged, so resizes within one orientation
        // do nothing.
        if (newOrientation != currentOrientation)
        {
          currentOrientation = newOrientation;
          SizeForm();
        }
      }
      catch (Exception)
      {
      }
    }

    private void FrmNewFolder_Load(object sender, System.EventArgs e)
    {
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        // Establishes the starting orientation that later Resize events compare against.
        currentOrientation = Globals.ScreenOrientation.Portrait;
        Rectangle res = Screen.PrimaryScreen.Bounds;
        if (res.Width > Screen.PrimaryScreen.Bounds.Height)
        {
          currentOrientation = Globals.ScreenOrientation.Landscape;
        }
        SizeForm();
      }
      catch
      {
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Passes focus on to the name box whenever the form itself receives focus.
    /// </summary>
    private void FrmNewFolder_GotFocus(object sender, EventArgs e)
    {
      if (txtNewFolder.Enabled)
      {
        txtNewFolder.Focus();
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Sets each label, text box or check box to the client width less equal margins on both sides,
    /// e.g. Left 4 in a 240-wide client gives width 232. The heading panel is not resized.
    /// </summary>
    private void SizeForm()
    {
      foreach (Control c in Controls)
      {
        if (c is Label || c is TextBox || c is CheckBox)
        {
          c.Width = ClientSize.Width - c.Left * 2;
        }
      }
    }
    #endregion

    #region Input box event handlers

    private void txtNewFolder_GotFocus(object sender, System.EventArgs e)
    {
      //  try to determine if we have a keyboard on the device
      if (!Keyboard.IsKeyboard(Keyboard.CheckMethod.kRegistry))
      {
        // Shows the soft input panel only when the check reports no hardware keyboard.
        inputPanel.Enabled = true;
      }
    }

    private void txtNewFolder_LostFocus(object sender, System.EventArgs e)
    {
      // Hides the soft input panel again once the name box loses focus.
      inputPanel.Enabled = false;
    }
    #endregion

  }
}
