/*
 * Shows a modal browser over the FTP server for picking either a file or a folder, and returns the
 * chosen path. ShowForm stores the session, root and mode, then opens the dialog with SetupForm as
 * its setup step. SetupForm sets the captions and lists the root through NavigateTo. Each FtpNode
 * is kept in its list item's Tag, which SelectedNode, navigation and EnableDisableOKButton read
 * back. Double-click, Enter, Backspace and the up button all route into NavigateTo. The OK button
 * is enabled only for a selection valid in the current mode.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Ftp.Library;


namespace PriraTor.Connectors.Ftp.Forms
{
	public partial class FolderBrowse_Form : Form
	{
		IContext _context = null;
		FtpSession _ftpSession = null;
		string _rootDirectory = "";
		/// <summary>
		/// True picks files and false picks folders; it drives the captions, the OK button rule and
		/// how ShowForm builds its result.
		/// </summary>
		bool _fileBrowseMode = false;

		public FolderBrowse_Form()
		{
			InitializeComponent();
		}


		/// <summary>
		/// The output path stays empty unless the dialog returns OK. With no selection in folder
		/// mode, the path shown in the folder box is returned. With one selection, the path of that
		/// node is returned.
		/// </summary>
		internal DialogResult ShowForm(FtpSession ftp_session, string root_path, bool file_browse_mode, IContext context, ISetting position_setting, IWin32Window owner, out string selected_node_path)
		{
			selected_node_path = "";

			_context = context;
			_ftpSession = ftp_session;
			_rootDirectory = root_path.NonNull();
			_fileBrowseMode = file_browse_mode;


			DialogResult dr = DialogHelper.ShowDialog(context, this, position_setting, owner, WindowStartupLocation.CenterParent, default, SetupForm);
			if (dr == DialogResult.OK)
			{
				if (FTP_ListView.SelectedItems.Count == 0)
				{
					if (!_fileBrowseMode)
					{
						selected_node_path = Folder_TextBox.Text;
						return dr;
					}
				}
				else if (FTP_ListView.SelectedItems.Count == 1)
				{
					selected_node_path = SelectedNode.Path;
				}
			}

			return dr;
		}


		bool SetupForm()
		{
			if (_fileBrowseMode)
			{
				Text = "Select a file";
				OK_Button.Text = "&Select File";
			}
			else
			{
				Text = "Select a folder";
				OK_Button.Text = "&Select Folder";
			}

			// The setup step's result is whether the first listing of the root succeeded.
			return NavigateTo(_rootDirectory);
		}


		bool NavigateTo(string folder_path)
		{
			try
			{
				// The path is normalised before the connection is checked and before the listing.
				folder_path = FtpPath.GetFullPath(folder_path);

				_ftpSession.EnsureConnected();

				_context.LogDebugMessage(LogLevel.Trace, $"Navigating to: {folder_path}");

				var children = _ftpSession.GetFolderChildren(folder_path);

				// The list is cleared and the path shown only after the listing has returned, so a
				// failed listing leaves the previous items and path in place.
				FTP_ListView.Items.Clear();
				Folder_TextBox.Text = folder_path;

				foreach (var node in children)
				{
					string size = "";
					string imageKey = "";

					// Symbolic links are shown as folders with no size, the same as directories.
					if (node.IsDirectory || node.IsSymbolicLink)
					{
						imageKey = "Folder";
					}
					else
					{
						// For example, a file of 1,572,864 bytes would show as 1.5 in the size
						// column.
						size = CommonFunctions.FormatByteValue(node.Size, ByteFormats.MegaBytes, "0.0", "0.0");
						imageKey = GetFileImageKey(node.Name, "File");
					}

					ListViewItem item = new ListViewItem(new string[] { node.Name, size });
					item.ImageKey = imageKey;
					// The node is kept in Tag so the selection can be mapped back to its path and
					// type later.
					item.Tag = node;

					FTP_ListView.Items.Add(item);
				}

				ResizeColumns();
				// Clearing the list drops any selection, so the OK button state is worked out
				// again for the new folder.
				EnableDisableOKButton();

				return true;
			}
			catch (Exception ex)
			{
				_context.LogException(LogLevel.Warning, ex, false);

				MessageBox.Show(this, ex.Message, "Browse Folder Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);

			}

			// On failure the caller gets false after a warning is logged and an error message box
			// is shown.
			return false;
		}


		string GetFileImageKey(string file_name, string default_image_key)
		{
			// default image key, set to one of the built in keys.
			string imageKey = default_image_key;

			// Only get an image for extension if it has one
			if (Path.HasExtension(file_name))
			{
				// Get the file extension of the filePath
				string fileExtension = Path.GetExtension(file_name);

				// Only add image to list, if fileExtension not exist in the ImageCollection
				if (!ListView_ImageList.Images.ContainsKey(fileExtension))
				{
					// Add Icon to imageList
					Icon iconForFile = CommonFunctions.GetSystemIcon(fileExtension, false);

					// Only add if an icon was bound to the extension, otherwise skip adding
					if (iconForFile != null)
					{
						// Icons are cached under the extension key, dot included, so each
						// extension asks the system for an icon at most once while it has one.
						// Extensions with no icon are looked up again each time and fall back to
						// the default key.
						ListView_ImageList.Images.Add(fileExtension, iconForFile);
					}
				}

				if (ListView_ImageList.Images.ContainsKey(fileExtension))
				{
					imageKey = fileExtension;
				}
			}

			return imageKey;
		}


		void ResizeColumns()
		{
			if (FTP_ListView.Columns.Count > 0)
			{
				FTP_ListView.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				// The name column takes the width left after the size column plus 2 pixels. For
				// example, a client width of 372 with a size column of 60 gives a name column of
				// 310.
				FTP_ListView.Columns[0].Width = (FTP_ListView.ClientSize.Width - (FTP_ListView.Columns[1].Width + 2));
			}
		}


		/// <summary>
		/// Requires at least one selected item; the item's Tag must hold the FtpNode set by
		/// NavigateTo.
		/// </summary>
		FtpNode SelectedNode
		{
			get
			{
				return (FtpNode)FTP_ListView.SelectedItems[0].Tag;
			}
		}


		void EnableDisableOKButton()
		{
			bool enable = false;

			if (_fileBrowseMode)
			{
				if (FTP_ListView.SelectedItems.Count == 1)
				{
					// File mode needs exactly one selected item that is neither a directory nor a
					// symbolic link.
					enable = !(SelectedNode.IsDirectory || SelectedNode.IsSymbolicLink);
				}
			}
			else
			{
				// Allow the directory to be used if nothing is selected in the list view
				if (FTP_ListView.SelectedItems.Count == 0)
				{
					enable = true;
				}
				else
				{
					// In folder mode a selected symbolic link disables OK, although it can still
					// be opened by navigation.
					enable = SelectedNode.IsDirectory;
				}
			}

			OK_Button.Enabled = enable;
		}


		void NavigateToListViewItem(ListViewItem list_view_item)
		{
			var selectedNode = (FtpNode)list_view_item.Tag;
			// Selecting a file here does nothing; only entries listed as folders are opened.
			if (selectedNode.IsDirectory || selectedNode.IsSymbolicLink)
			{
				NavigateTo(selectedNode.Path);
			}
		}


		private void FTP_ListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// GetItemAt returns null for a double-click on empty space, which is then ignored.
			ListViewItem list_view_item = FTP_ListView.GetItemAt(e.X, e.Y);
			if (list_view_item != null)
			{
				NavigateToListViewItem(list_view_item);
			}
		}


		private void FTP_ListView_KeyPress(object sender, KeyPressEventArgs e)
		{
			// These are the character codes that KeyPress reports for Backspace and Enter.
			const char BACKSPACE = (char)8;
			const char ENTER = (char)13;

			switch (e.KeyChar)
			{
				case BACKSPACE:
					NavigateUpDirectory();
					break;

				case ENTER:
					if (FTP_ListView.SelectedItems.Count > 0)
					{
						NavigateToListViewItem(FTP_ListView.SelectedItems[0]);
					}
					break;
			}
		}


		private void NavigateUp_Button_Click(object sender, EventArgs e)
		{
			NavigateUpDirectory();
		}


		void NavigateUpDirectory()
		{
			// The parent is the shown path cut at its last '/'. For example, "/data/in" becomes
			// "/data". A path with no '/' is left as it is.
			int last_separator_index = Folder_TextBox.Text.LastIndexOf('/');
			if (last_separator_index > -1)
			{
				string parent_folder = Folder_TextBox.Text.Substring(0, last_separator_index);
				NavigateTo(parent_folder);
			}
		}


		private void FTP_ListView_Resize(object sender, EventArgs e)
		{
			ResizeColumns();
		}
		

		private void OK_Button_Click(object sender, EventArgs e)
		{
			// Setting DialogResult before Close makes ShowForm see OK and build its result from
			// the current selection.
			base.DialogResult = DialogResult.OK;
			Close();
		}


		private void Cancel_Button_Click(object sender, EventArgs e)
		{
			base.DialogResult = DialogResult.Cancel;
			Close();
		}


		private void FTP_ListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnableDisableOKButton();
		}
	}
}
