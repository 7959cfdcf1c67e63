/*
 * Shows a dialog in which the user unchecks folders to leave out of sync, then saves that choice.
 * The folder tree is bound once the window's source is initialized. On Save, CollectUncheckedPaths
 * walks the bound view models, and each unchecked folder's path is converted to a server path and
 * written to SCSNoSync in a single transaction that first clears the earlier entries. A successful
 * save requests a rescan and closes the window. A failure logs the error, shows a message and
 * leaves the window open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MiteNia
{
    public partial class SCSFolderTreeWPF : Window
    {
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
            // Filled when the window is shown, not when InitFolderTree builds it ahead of time.
            tree.ItemsSource = SCSFolderViewModel.CreateFolderView();
        }

        public SCSFolderTreeWPF()
        {
            InitializeComponent();
            MemoryStream stream = new MemoryStream();
            Properties.Resources.SCS_DEFAULT.Save(stream);

            // Save leaves the MemoryStream positioned at its end, so it is rewound before
            // BitmapFrame.Create reads the image from it.
            stream.Seek(0, SeekOrigin.Begin);
            this.Icon = BitmapFrame.Create(stream);
            // If any lookup throws, the error is logged, and that control and every one after it
            // keep their designer text.
            try
            {
                this.Title = MsgTable.MsgHash["MSG_SCSC_SYNCFOLDER_TITLE"].ToString();
                labelText.Content = MsgTable.MsgHash["MSG_SCSC_SYNCFOLDER_TEXT"].ToString();
                buttonSave.Content = MsgTable.MsgHash["MSG_SCSC_SYNCFOLDER_BTN_SAVE"].ToString();
                buttonCancel.Content = MsgTable.MsgHash["MSG_SCSC_SYNCFOLDER_BTN_CANCEL"].ToString();
            }
            catch (Exception ex)
            {
                Logger.Error("FOLDER TREE ERROR - " + ex.Message);
            }

            this.tree.Focus();
        }

        /// <summary>
        /// Recursively appends the Path of each folder whose IsChecked equals false and does not
        /// descend into it, so its subfolders are not listed separately. Any other state recurses
        /// into Children. A null collection adds nothing.
        /// </summary>
        private void CollectUncheckedPaths(IEnumerable items, List<string> noSyncPaths)
        {
            if (items == null)
                return;
            foreach (var item in items)
            {
                SCSFolderViewModel folder = item as SCSFolderViewModel;
                if (folder.IsChecked == false)
                {
                    noSyncPaths.Add(folder.Path);
                }
                else
                {
                    // The model's children are walked, so branches never expanded are kept too.
                    CollectUncheckedPaths(folder.Children, noSyncPaths);
                }
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SCSNoSync NoSync = null;
            try
            {
                List<string> noSyncPaths = new List<string>();
                CollectUncheckedPaths(this.tree.Items, noSyncPaths);

                NoSync = new SCSNoSync();
                NoSync.BeginTransaction();
                // Clean runs inside the same transaction as the adds, so the saved list replaces
                // the previous one as a whole.
                NoSync.Clean();

                foreach (string path in noSyncPaths)
                {
                    string serverPath = SCSUtilIO.ConvertToServerPath(path);
                    NoSync.Add(serverPath, SCSNoSync.NoSyncType.USER_DEFINED_FOLDER);
                }

                NoSync.CommitTransaction();
                NoSync.RefreshHash();
                NoSync.Close();
                Logger.Debug("Rescan - Custom Sync Settings Saved");

                // The rescan is requested only after a successful save. On failure it stays unset,
                // the user is told and the window stays open.
                SCSStatus.isNeedRescan = true;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Failed to Save No Sync Folder - {0}", ex.Message));
                // closing the connection rolls back its open transaction
                if (NoSync != null) NoSync.Close();
                // The shown text is the localized save-failure message followed directly by the
                // exception message, with no separator.
                MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_SAVE"].ToString() + ex.Message);
                return;
            }

            // Reached only after a successful save, because the catch block returns early.
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    public class TreeViewCustomizer : DependencyObject
    {
        /// <summary>
        /// Registered without metadata, so reading it on an element where it was never set gives
        /// false.
        /// </summary>
        public static readonly DependencyProperty ContextMenuOpenedProperty =
            DependencyProperty.RegisterAttached("ContextMenuOpened", typeof(bool), typeof(TreeViewCustomizer));
        public static bool GetContextMenuOpened(DependencyObject obj)
        {
            return (bool)obj.GetValue(ContextMenuOpenedProperty);
        }

        public static void SetContextMenuOpened(DependencyObject obj, bool value)
        {
            obj.SetValue(ContextMenuOpenedProperty, value);
        }
    }
}
