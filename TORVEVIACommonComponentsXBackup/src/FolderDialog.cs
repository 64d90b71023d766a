/*
 * Wraps a FolderBrowserDialog with a fixed prompt; call DisplayDialog first, then read Path, which
 * returns the dialog's SelectedPath.
 */
using System;
using System.Windows.Forms;

namespace TORVEVIA.CommonComponents.XBackup
{
	/// <summary>
	/// 选择文件夹对话框
	/// </summary>
	public class FolderDialog
	{
		private FolderBrowserDialog dialog = new FolderBrowserDialog();

		/// <summary>
		/// 显示对话框，由用户选择文件夹
		/// </summary>
		public DialogResult DisplayDialog()
		{
			dialog.Description = "请选择备份文件夹";
			return dialog.ShowDialog();
		}

		/// <summary>
		/// 选中的文件夹，未选择时为空
		/// </summary>
		public string Path
		{
			get { return dialog.SelectedPath; }
		}
	}
}
