/*
 * Builds a tri-state checkbox tree of folders for choosing which ones sync. CreateFolderView
 * refreshes the paths and the no-sync table, then makes three top nodes: the base folder, the sync
 * folder and the shared folder. It fills the last two from full directory listings, using a
 * hashtable that maps each folder key ending in "/" to its node. Initialize then links each child
 * to its parent and works out parent check states from the bottom up. After that, setting
 * IsChecked pushes a definite value down to descendants, recomputes ancestors and raises
 * PropertyChanged on each node that changes. A separate static entry point constructs
 * SCSFolderTreeWPF once on its own STA thread.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MiteNia
{
    public class SCSFolderViewModel : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Set only by Initialize. It stays null for the three top nodes and for every node before
        /// Initialize runs, so until then SetIsChecked cannot reach upward.
        /// </summary>
        private SCSFolderViewModel _parent;

        #endregion

        #region Constructors

        private SCSFolderViewModel(string name, string path, BitmapSource src, bool? isChecked, bool isCheckBoxEnabled, Visibility isCheckBoxVisible, Thickness iconMargin, bool isExpanded)
        {
            this.Name = name;
            this.Path = path;
            this.IconSource = src;
            // Writes the field directly instead of the property, so construction raises no change
            // event and starts no propagation.
            this._isChecked = isChecked;
            this.IsCheckBoxEnabled = isCheckBoxEnabled;
            this.IsCheckBoxVisible = isCheckBoxVisible;
            this.IconMargin = iconMargin;
            this.IsExpanded = isExpanded;

            this.Children = new List<SCSFolderViewModel>();
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Runs on the STA thread. _isInited becomes true only if the constructor returns; a
        /// failure is logged, and a later InitFolderTree call starts a new attempt.
        /// </summary>
        private static void InitFolderTreeThread()
        {
            try
            {
                new SCSFolderTreeWPF();
                _isInited = true;
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Failed to init Folder Tree - {0}", ex.Message));
            }
        }

        #endregion

        #region Public Static Methods

        public static void InitFolderTree()
        {
            if (!_isInited)
            {
                Thread thr = new Thread(new ThreadStart(InitFolderTreeThread));
                // WPF objects need an STA thread, and the apartment state must be set before
                // Start.
                thr.SetApartmentState(ApartmentState.STA);
                thr.Start();
            }
        }

        /// <summary>
        /// Returns the nodes in the order root, sync, shared. It returns null if any step throws,
        /// including when any of the three paths is null or empty, so callers must handle null.
        /// </summary>
        public static List<SCSFolderViewModel> CreateFolderView()
        {
            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                SCSApplicationContext.UpdateSyncFolder();
                if (string.IsNullOrEmpty(SCSApplicationContext.fPath) || string.IsNullOrEmpty(SCSApplicationContext.fPathSync) || string.IsNullOrEmpty(SCSApplicationContext.fPathShared))
                {
                    throw new Exception("null or empty path");
                }
                Logger.Debug(string.Format("FOLDER VIEW - UPDATE PATH: {0}", sw.ElapsedMilliseconds));

                // Must run before the nodes are built, because their starting check states read
                // noSyncDirTable.
                SCSApplicationContext.RefreshNosync();
                Logger.Debug(string.Format("FOLDER VIEW - REFRESH NO SYNC: {0}", sw.ElapsedMilliseconds));

                // The base folder is the root: its checkbox is collapsed and disabled, it uses the
                // root margin, it starts checked and collapsed. The sync and shared nodes start
                // expanded and are checked unless "/" or "/Shared" is in the no-sync table.
                SCSFolderViewModel root = InitFolderViewModel(SCSApplicationContext.fPath, true, true, false);
                SCSFolderViewModel dirSync = InitFolderViewModel(SCSApplicationContext.fPathSync, (!SCSNoSync.noSyncDirTable.Contains("/")), false, true);
                SCSFolderViewModel sharedDir = InitFolderViewModel(SCSApplicationContext.fPathShared, (!SCSNoSync.noSyncDirTable.Contains("/Shared")), false, true);
                Logger.Debug(string.Format("FOLDER VIEW - INIT MODEL: {0}", sw.ElapsedMilliseconds));

                // The sync tree is keyed at "/" as given, while GetSharedDirList keys its root as
                // "/Shared/".
                GetDirList(dirSync, "/", SCSSyncType.SYNC);
                GetSharedDirList(sharedDir, "/Shared", SCSSyncType.SHARED);
                Logger.Debug(string.Format("FOLDER VIEW - GET LIST: {0}", sw.ElapsedMilliseconds));

                // Runs only after both listings are attached, so every parent's mixed state is
                // worked out from its final children. If a node here is null, the call throws and
                // the method returns null.
                root.Initialize();
                dirSync.Initialize();
                sharedDir.Initialize();

                return new List<SCSFolderViewModel> { root, dirSync, sharedDir };
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Create Folder View - {0}", e.Message));
                return null;
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failure partway through leaves the tree partly
        /// filled. A null listing leaves the node without children.
        /// </summary>
        private static void GetDirList(SCSFolderViewModel rootNode, string rootPath, SCSSyncType synctype)
        {
            try
            {
                if (rootNode == null)
                {
                    Logger.Debug("NULL Root Node");
                    return;
                }

                Hashtable nodeList = new Hashtable();
                nodeList.Add(rootPath, rootNode);
                FileList fileList = SCSFileMeta.GetFullDirList<FileList>(synctype);
                if (fileList.fileList == null)
                {
                    Logger.Debug("File List is NULL.");
                    return;
                }

                // Orders by path, then by checkName. For example, items under "/" sort before
                // items under "/a/", so the node for folder "a" is keyed as "/a/" before those
                // items look up their parent.
                Array.Sort(fileList.fileList, (item1, item2) =>
                {
                    int compPath = item1.path.CompareTo(item2.path);
                    int compName = item1.checkName.CompareTo(item2.checkName);
                    return (compPath == 0) ? compName : compPath;
                });

                foreach (FileTpl item in fileList.fileList)
                {
                    InsertItem(nodeList, item, rootPath);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Get Dir List - {0}", e.Message));
            }
        }

        /// <summary>
        /// Works like GetDirList but reads the subscribed listing. It also stops on an empty array,
        /// and it appends "/" to the root key so it matches the keys AddNode creates.
        /// </summary>
        private static void GetSharedDirList(SCSFolderViewModel rootNode, string rootPath, SCSSyncType synctype)
        {
            try
            {
                if (rootNode == null)
                {
                    Logger.Debug("NULL Root Node");
                    return;
                }

                Hashtable nodeList = new Hashtable();
                nodeList.Add(rootPath + "/", rootNode);
                SubscribedFileList fileList = SCSFileMeta.GetFullDirList<SubscribedFileList>(synctype);
                if (fileList.subscribedFileList == null || fileList.subscribedFileList.Length == 0)
                {
                    Logger.Debug("Shared File List is NULL.");
                    return;
                }

                Array.Sort(fileList.subscribedFileList, (item1, item2) =>
                {
                    int compPath = item1.path.CompareTo(item2.path);
                    int compName = item1.checkName.CompareTo(item2.checkName);
                    return (compPath == 0) ? compName : compPath;
                });

                foreach (SubscribedFileTpl item in fileList.subscribedFileList)
                {
                    InsertItem(nodeList, item, rootPath);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Get Dir List - {0}", e.Message));
            }
        }

        /// <summary>
        /// Precondition: dirPath must already be a key; otherwise parentNode is null and the read
        /// of IsChecked throws. dirPath ends in "/", so Combine adds no separator: "/a/" and "b"
        /// give "/a/b", stored under the key "/a/b/". If that key already exists, Hashtable.Add
        /// throws, and the caller's catch ends the whole listing.
        /// </summary>
        private static bool AddNode(Hashtable nodeList, string dirPath, string fileName)
        {
            string filePath = System.IO.Path.Combine(dirPath, fileName);
            // The local form becomes the node's Path and selects its icon; the hashtable key stays
            // in listing form.
            string localPath = SCSUtilIO.ConvertToLocalPath(filePath);

            SCSFolderViewModel parentNode = (SCSFolderViewModel)nodeList[dirPath];

            // A child starts unchecked when its own path is in the no-sync table or its parent is
            // unchecked. A parent whose IsChecked is null (mixed) leaves it checked.
            bool isChecked = !(SCSNoSync.noSyncDirTable.Contains(filePath) || parentNode.IsChecked == false);

            // A non-root node gets a visible, enabled checkbox and starts collapsed. If building
            // it fails, it returns null, and nothing is added.
            SCSFolderViewModel child = InitFolderViewModel(localPath, fileName, isChecked, false, false);
            if (child == null)
                return false;

            nodeList.Add(filePath + "/", child);
            parentNode.Children.Add(child);
            return true;
        }

        /// <summary>
        /// item.path is the key of the containing folder and item.name is the entry. If that folder
        /// has no node yet, it is added from its shared-path form, but only when its own parent is
        /// already keyed. A gap of more than one level leaves the item out, and the method returns
        /// false.
        /// </summary>
        private static bool InsertItem(Hashtable nodeList, FileTpl item, string rootPath)
        {
            // SubscribedFileTpl items (a FileTpl subclass) come through here too.
            if (string.IsNullOrEmpty(item.name) || string.IsNullOrEmpty(item.path) || (item.name == rootPath))
                return false;

            if (!nodeList.ContainsKey(item.path))
            {
                string itemSharedPath = SCSUtilIO.GetSharedFolderPath(item.path);
                string dirPath = SCSUtilIO.GetDirOfPath(itemSharedPath) + "/";
                string fileName = SCSUtilIO.GetNameOfPath(itemSharedPath);
                if (nodeList.ContainsKey(dirPath))
                {
                    if (!AddNode(nodeList, dirPath, fileName))
                        return false;
                }
            }
            return nodeList.ContainsKey(item.path) && AddNode(nodeList, item.path, item.name);
        }

        /// <summary>
        /// Takes the display name from the local path; the three top nodes are built through this
        /// overload.
        /// </summary>
        private static SCSFolderViewModel InitFolderViewModel(string dirPath, bool? isChecked, bool isRoot, bool isExpanded)
        {
            return InitFolderViewModel(dirPath, SCSUtilIO.GetNameOfLocalPath(dirPath), isChecked, isRoot, isExpanded);
        }

        /// <summary>
        /// isRoot decides three settings at once: whether the checkbox is enabled, whether it is
        /// visible, and which icon margin is used. It returns null if the icon lookup or the
        /// constructor throws.
        /// </summary>
        private static SCSFolderViewModel InitFolderViewModel(string dirPath, string name, bool? isChecked, bool isRoot, bool isExpanded)
        {
            try
            {
                return new SCSFolderViewModel(
                    name,
                    dirPath,
                    GetIcon.GetIconBitmapSource(dirPath),
                    isChecked,
                    !isRoot,
                    (isRoot ? Visibility.Collapsed : Visibility.Visible),
                    (isRoot ? _defRootMargin : _defFolderMargin),
                    isExpanded);
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Failed to Initialize Folder View Model - {0}", e.Message));
                return null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks the tree depth first. _parent is set before the recursive call, so a child's
        /// changed state already re-checks this node, and the final VerifyCheckState after the loop
        /// settles it. Leaves keep their starting value, and an exception skips any remaining
        /// siblings.
        /// </summary>
        private void Initialize()
        {
            try
            {
                foreach (SCSFolderViewModel child in Children)
                {
                    child._parent = this;
                    child.Initialize();
                }

                if (Children.Count > 0)
                    VerifyCheckState();
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Initialize Folder View Check State - {0}", e.Message));
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Filled by AddNode before Initialize; adding to it raises no change notification.
        /// </summary>
        public List<SCSFolderViewModel> Children
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Path
        {
            get;
            private set;
        }

        public BitmapSource IconSource
        {
            get;
            private set;
        }

        public Thickness IconMargin
        {
            get;
            private set;
        }

        public bool IsExpanded
        {
            get;
            private set;
        }

        public Visibility IsCheckBoxVisible
        {
            get;
            private set;
        }

        public bool IsCheckBoxEnabled
        {
            get;
            private set;
        }

        #endregion

        #region IsChecked

        private static Thickness _defRootMargin = new Thickness(-20, 0, 0, 0);
        private static Thickness _defFolderMargin = new Thickness(6, 0, 0, 0);

        private bool? _isChecked = false;
        /// <summary>
        /// Shared across threads. It is written on the init thread only after a successful
        /// construction.
        /// </summary>
        private static bool _isInited = false;

        #region Public Methods

        /// <summary>
        /// Assigning from outside propagates both down to the children and up to the ancestors.
        /// </summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set { this.SetIsChecked(value, true, true); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The equality check also stops recursion at any node that would not change. A null value
        /// is never pushed down, since the mixed state only comes from children. Children are
        /// updated with updateParent false, so this node re-checks its parent once instead of once
        /// per child.
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked)
                return;

            _isChecked = value;

            if (updateChildren && _isChecked.HasValue)
                this.Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));

            if (updateParent && _parent != null)
                _parent.VerifyCheckState();

            // Raised after descendants and ancestors are updated, so handlers see the whole tree
            // in a consistent state.
            this.OnPropertyChanged("IsChecked");
        }

        private void VerifyCheckState()
        {
            bool? state = this.IsChecked;
            // The first child's value is taken, and any child that differs from it makes the
            // result null: children true,true give true; true,false give null; false,false give
            // false. A node without children keeps its own value.
            for (int i = 0; i < this.Children.Count; ++i)
            {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // Passing updateChildren as false keeps the derived state from overwriting the
            // children. Passing updateParent as true lets a change climb, and it stops at the
            // first ancestor whose value stays the same.
            this.SetIsChecked(state, false, true);
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised on the calling thread; with no subscribers, nothing happens.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion
        #endregion
    }
}
