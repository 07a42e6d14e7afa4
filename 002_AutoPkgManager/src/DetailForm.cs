/*
 * Shows one package in a three-tab window: a text summary, a tree table of its files and a grid of
 * its license files. The constructor fixes the call order. The package is stored first because
 * every later step reads _package. The tree model is created before files are added because
 * AddPackageInfoToTreeView writes through _model. DetailModel wraps the tree table view, turns
 * each file entry into a root or child DetailDataNode, and lets the form resize the columns once
 * all nodes are in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AutoPkgManager.Properties;
using ZalteVo;

namespace AutoPkgManager
{
    public partial class DetailForm : Form
    {
        /// <summary>
        /// Set once by SetPackageData; the later steps either return early on null or read through
        /// it.
        /// </summary>
        private Package _package;
        /// <summary>
        /// Maps each file's full path (parent path, separator, file name) to its tree node, so a
        /// later entry whose ParentPath matches a key is placed under that node.
        /// </summary>
        private Dictionary<string, DetailDataNode> DetailDataList;
        private DetailModel _model;

        public DetailForm(Package pack)
        {
            InitializeComponent();
            // Must come first: SetBaseInfo, AddPackageInfoToTreeView and AddLicenseFileInfo all
            // read _package.
            SetPackageData(pack);
            SetBaseInfo();
            InitTreeTableView();
            AddPackageInfoToTreeView();
            AddLicenseFileInfo(); //许可证文件信息显示
        }

        //设置要显示数据
        private void SetPackageData(Package pkg)
        {
            _package = pkg;
        }

        //初始化TreeTableView
        private void InitTreeTableView()
        {
            _model = new DetailModel(_treeTableView);
            // Binding the model to the view makes the model's insert and clear calls appear in
            // _treeTableView.
            _treeTableView.Model = _model;
        }

        //设置基本信息
        private void SetBaseInfo()
        {
            if (_package == null)
            {
                return;
            }
            //软件名称
            StringBuilder strBuilder = new StringBuilder();
            // Each section is a bracketed resource title, its value on the next line, then a blank
            // line.
            strBuilder.Append("[" + Resources.Name + "]");
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(_package.Name);
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(Environment.NewLine);
            //版本号
            strBuilder.Append("[" + Resources.Version + "]");
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(_package.Version);
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(Environment.NewLine);
            //供应商
            strBuilder.Append("[" + Resources.Supplier + "]");
            strBuilder.Append(Environment.NewLine);
            // The supplier value comes from a resource string rather than from the package.
            strBuilder.Append("[" + Resources.Braneza + "]");
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(Environment.NewLine);
            //版权声明
            strBuilder.Append(Resources.Copyright);
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(Resources.LicenseNoteEn);
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(Environment.NewLine);
            //描述
            strBuilder.Append(Resources.Describe);
            strBuilder.Append(Environment.NewLine);
            // Note holds several description lines joined by '|', and each piece goes on its own
            // line, so "a|b" gives two lines.
            var lstArray = _package.Note.Split(new char[] { '|' });
            foreach (string str in lstArray)
            {
                strBuilder.Append(str);
                strBuilder.Append(Environment.NewLine);
            }
            strBuilder.Append(Environment.NewLine);
            PatchBaseInfoText.Text = strBuilder.ToString();
        }

        //添加补丁信息到树形表单
        private void AddPackageInfoToTreeView()
        {
            if (_package == null)
            {
                return;
            }
            if (DetailDataList == null)
            {
                DetailDataList = new Dictionary<string, DetailDataNode>();
            }
            try
            {
                _model.Clear();
                // Entries are handled in list order, so a parent must come before its children; an
                // entry whose parent path isn't a key yet becomes a root.
                foreach (var item in _package.FileInfo.PtFiles)
                {
                    // A null ParentPath concatenates as empty, so on Windows a root file "bin"
                    // gets the key "\bin", and a child of it must carry ParentPath "\bin" to be
                    // nested.
                    string path = item.ParentPath + System.IO.Path.DirectorySeparatorChar + item.FileName;
                    if (item.ParentPath != null && DetailDataList.ContainsKey(item.ParentPath))
                    {
                        DetailDataNode parentNode;
                        DetailDataList.TryGetValue(item.ParentPath, out parentNode);
                        DetailDataNode node = _model.AddChildNode(item.FileName, item.FileVersion, item.InstallState, parentNode);
                        // On a duplicate child path the map keeps the first node, but the new node
                        // is still added to the tree.
                        if (!DetailDataList.ContainsKey(path))
                        {
                            DetailDataList.Add(path, node);
                        }
                    }
                    else
                    {
                        DetailDataNode node = _model.AddRootNode(item.FileName, item.FileVersion, item.InstallState);
                        // Add throws on a duplicate root path; the catch below then shows the
                        // message, and the rest of the list and the column adjustment are skipped.
                        DetailDataList.Add(path, node);
                    }
                }
                // Widths are adjusted once, after all nodes are in, rather than once per node.
                _model.AdjustColumnWidths();
            }
            catch (Exception e)
            {
                MessageBox.Show("AddPackageInfoToTreeView: " + e.Message);
            }
        }

        //添加许可证文件信息
        private void AddLicenseFileInfo()
        {
            // The tab is hidden when there is no array, when it is empty, or when its first entry
            // is null.
            if (_package.LicFiles == null || _package.LicFiles.LicenseFileArray == null || _package.LicFiles.LicenseFileArray.Length == 0 || _package.LicFiles.LicenseFileArray[0] == null)
            {
                // Detaching the page from its TabControl removes the tab from the window.
                LicenseFilesPage.Parent = null; //不显示许可证界面
                return;
            }
            LicenseFilesPage.Parent = DetailTabCtrl;
            // nRow counts grid rows, not array positions, because null entries are skipped: [a,
            // null, b] fills rows 0 and 1.
            int nRow = 0;
            foreach (LicenseFile licFile in _package.LicFiles.LicenseFileArray)
            {
                if (licFile != null)
                {
                    LicenseGridView.Rows.Add();
                    LicenseGridView.Rows[nRow].Cells[0].Value = licFile.LibName;
                    LicenseGridView.Rows[nRow].Cells[1].Value = licFile.Version;
                    LicenseGridView.Rows[nRow].Cells[2].Value = licFile.Name;
                    nRow++;
                }
            }
        }
    }

    /// <summary>
    /// Tree table model for the detail tab, with three columns: name, version and install state.
    /// </summary>
    internal class DetailModel : AbstractTreeTableModel
    {
        private TreeTableView _view;
        /// <summary>
        /// These indexes match the order of the AddColumn calls in the constructor.
        /// </summary>
        public int _COLUMN_NAME = 0;
        public int _COLUMN_VERSION = 1;
        public int _COLUMN_STATE = 2;


        public DetailModel(TreeTableView view)
        {
            this._view = view;
            // The trailing spaces lengthen the header labels.
            var columnNameString = Resources.Name + "                                                  ";
            var columnVersionString = Resources.Version + "      ";
            var columnStateString = Resources.InstallState + "   ";
            UnderlyingModel.AddColumn(columnNameString, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(columnVersionString, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(columnStateString, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        public DetailDataNode AddChildNode(string sName, string sVersion, string sInstallState, DetailDataNode parent)
        {
            DetailDataNode node = null;
            try
            {
                // Updates are suspended around the insert and are always resumed in finally, even
                // when the insert fails.
                _view.BeginUpdate();
                node = new DetailDataNode(sName, sVersion, sInstallState, this, parent);
                // The inserted event carries the parent and the index the parent reports for the
                // new node, which tells the view where the row appears.
                TreeTableModelEventArgs e = new TreeTableModelEventArgs(parent, parent.GetIndex(node), node);
                RaiseInserted(e);
                // Every child insert expands the whole tree, so all nested files stay visible.
                _view.ExpandAll();
            }
            catch (Exception e)
            {
                MessageBox.Show("AddChildNode: " + e.Message);
            }
            finally
            {
                _view.EndUpdate();
            }
            // On failure the error is shown, and whatever node was built, possibly null, is
            // returned.
            return node;
        }

        internal void AdjustColumnWidths()
        {
            try
            {
                for (var column = 0; column < View.Columns.Count; column++)
                    View.AdjustColumnWidth(column, true);
            }
            catch (Exception e)
            {
                MessageBox.Show("AdjustColumnWidths: " + e.Message);
            }
        }

        /// <summary>
        /// Adds a node that the caller has already built as a root; BeginUpdate runs before the try
        /// and EndUpdate runs in finally.
        /// </summary>
        public DetailDataNode AddRootNode(DetailDataNode node)
        {
            _view.BeginUpdate();
            try
            {
                UnderlyingModel.AddRootNode(node);
            }
            catch (Exception e)
            {
                MessageBox.Show("AddRootNode1: " + e.Message);
            }
            finally
            {
                _view.EndUpdate();
            }
            return node;
        }

        /// <summary>
        /// Builds the node with a null parent and adds it to the underlying model's root list.
        /// </summary>
        public DetailDataNode AddRootNode(string sName, string sVersion, string sInstallState)
        {
            DetailDataNode node = null;
            try
            {
                _view.BeginUpdate();
                node = new DetailDataNode(sName, sVersion, sInstallState, this, null);
                UnderlyingModel.AddRootNode(node);
            }
            catch (Exception e)
            {
                MessageBox.Show("AddRootNode2: " + e.Message);
            }
            finally
            {
                _view.EndUpdate();
            }
            return node;
        }

        public void Clear()
        {
            // Clears only the root list; AddPackageInfoToTreeView calls this before it fills the
            // tree.
            UnderlyingModel.ClearRootNodes();
        }

        public TreeTableView View
        {
            get { return _view; }
        }
    }
}
