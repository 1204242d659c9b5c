/*
 * Lets the user pick a slot on the main window's action bar in which to store a command. When no
 * port is given, the constructor binds three standard slots; when a port is given, it binds
 * sixteen Non-ZallaRo slots. Each dialog button's Tag holds an action-bar button, and its Content
 * shows the slot name from the SavedFunc in that button's Tag. SavedFunc_Click closes this window,
 * asks before overwriting a used slot, then opens SavedFuncDialog with the command and port. The
 * window's Tag becomes that action-bar button after a save and null after an unsaved
 * SavedFuncDialog, and the caller reads it after closing.
 */
using mdaTool.actionbar;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
	/// <summary>
	/// SelectSaveTarget.xaml 的互動邏輯
	/// </summary>
	public partial class SelectSaveTarget : Window
	{
		/// <summary>
		/// The command text passed unchanged to SavedFuncDialog.
		/// </summary>
		private string _command = "";
		/// <summary>
		/// Stays empty for the standard slots; the constructor's port argument decides both this
		/// value and which slot set is bound.
		/// </summary>
		private string _port = "";

		public SelectSaveTarget(string command, string port = "")
		{
			InitializeComponent();
			DataContext = this;

			_command = command;
			ActionBarControl actionBar = Util.MainWindow.BorderControl.Child as ActionBarControl;

			// An empty port chooses the three-slot layout, with the Non-ZallaRo panel collapsed.
			if (port == "") // 非 Non-ZallaRo 協議
			{
				BorderNonZallaRo.Visibility = Visibility.Collapsed;

				Button1.Tag = actionBar.Button_CommandSave1;
				Button2.Tag = actionBar.Button_CommandSave2;
				Button3.Tag = actionBar.Button_CommandSave3;

				Button1.Content = (actionBar.Button_CommandSave1.Tag as SavedFunc).Name;
				Button2.Content = (actionBar.Button_CommandSave2.Tag as SavedFunc).Name;
				Button3.Content = (actionBar.Button_CommandSave3.Tag as SavedFunc).Name;
			}
			else // Non-ZallaRo 協議
			{
				_port = port;
				BorderNonZallaRo.Visibility = Visibility.Visible;

				Button1.Tag = actionBar.Button_NonZallaRo_CommandSave1;
				Button2.Tag = actionBar.Button_NonZallaRo_CommandSave2;
				Button3.Tag = actionBar.Button_NonZallaRo_CommandSave3;
				Button4.Tag = actionBar.Button_NonZallaRo_CommandSave4;
				Button5.Tag = actionBar.Button_NonZallaRo_CommandSave5;
				Button6.Tag = actionBar.Button_NonZallaRo_CommandSave6;
				Button7.Tag = actionBar.Button_NonZallaRo_CommandSave7;
				Button8.Tag = actionBar.Button_NonZallaRo_CommandSave8;
				Button9.Tag = actionBar.Button_NonZallaRo_CommandSave9;
				Button10.Tag = actionBar.Button_NonZallaRo_CommandSave10;
				Button11.Tag = actionBar.Button_NonZallaRo_CommandSave11;
				Button12.Tag = actionBar.Button_NonZallaRo_CommandSave12;
				Button13.Tag = actionBar.Button_NonZallaRo_CommandSave13;
				Button14.Tag = actionBar.Button_NonZallaRo_CommandSave14;
				Button15.Tag = actionBar.Button_NonZallaRo_CommandSave15;
				Button16.Tag = actionBar.Button_NonZallaRo_CommandSave16;

				Button1.Content = (actionBar.Button_NonZallaRo_CommandSave1.Tag as SavedFunc).Name;
				Button2.Content = (actionBar.Button_NonZallaRo_CommandSave2.Tag as SavedFunc).Name;
				Button3.Content = (actionBar.Button_NonZallaRo_CommandSave3.Tag as SavedFunc).Name;
				Button4.Content = (actionBar.Button_NonZallaRo_CommandSave4.Tag as SavedFunc).Name;
				Button5.Content = (actionBar.Button_NonZallaRo_CommandSave5.Tag as SavedFunc).Name;
				Button6.Content = (actionBar.Button_NonZallaRo_CommandSave6.Tag as SavedFunc).Name;
				Button7.Content = (actionBar.Button_NonZallaRo_CommandSave7.Tag as SavedFunc).Name;
				Button8.Content = (actionBar.Button_NonZallaRo_CommandSave8.Tag as SavedFunc).Name;
				Button9.Content = (actionBar.Button_NonZallaRo_CommandSave9.Tag as SavedFunc).Name;
				Button10.Content = (actionBar.Button_NonZallaRo_CommandSave10.Tag as SavedFunc).Name;
				Button11.Content = (actionBar.Button_NonZallaRo_CommandSave11.Tag as SavedFunc).Name;
				Button12.Content = (actionBar.Button_NonZallaRo_CommandSave12.Tag as SavedFunc).Name;
				Button13.Content = (actionBar.Button_NonZallaRo_CommandSave13.Tag as SavedFunc).Name;
				Button14.Content = (actionBar.Button_NonZallaRo_CommandSave14.Tag as SavedFunc).Name;
				Button15.Content = (actionBar.Button_NonZallaRo_CommandSave15.Tag as SavedFunc).Name;
				Button16.Content = (actionBar.Button_NonZallaRo_CommandSave16.Tag as SavedFunc).Name;
			}
		}

		private void SavedFunc_Click(object sender, RoutedEventArgs e)
		{
			// Two Tag hops: the clicked dialog button leads to its action-bar button, which in
			// turn holds the SavedFunc for that slot.
			Button button = (sender as Button).Tag as Button;
			SavedFunc saved_func = button.Tag as SavedFunc;

			// The window closes before the prompt and SavedFuncDialog appear, so those dialogs are
			// shown without it.
			Close();

			// 此按鈕已存有指令
			if (saved_func.Command != "" || (saved_func.IsZallaRo == false && saved_func.Port != 4352))
			{
				// A slot counts as used when its command is non-empty or, for a non-ZallaRo slot,
				// its port differs from 4352; confirmation is asked only in that case.
				Dialog dialog = new Dialog(
					CultureHelper.Translate("SelectSaveTarget_Title_Data_lost"),
					CultureHelper.Translate("Original_data_saved_in") + " \"" + saved_func.Name + "\" " + CultureHelper.Translate("will_be_lost") + ".\n\n" + CultureHelper.Translate("Would_you_like_to_proceed") + "?",
					CultureHelper.Translate("BtnYes"),
					CultureHelper.Translate("BtnCancel"),
					false);

				dialog.ShowDialog();

				// Declining returns before SavedFuncDialog opens, so the slot keeps its data and
				// this window's Tag is not set.
				if (dialog.DialogResult == false)
				{
					return;
				}
			}

			SavedFuncDialog saveDialog = new SavedFuncDialog(saved_func, _command, _port);

			saveDialog.ShowDialog();

			// Save 表示有儲存成功
			Tag = (saveDialog.Tag.ToString() == "Save") ? button : null;
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
