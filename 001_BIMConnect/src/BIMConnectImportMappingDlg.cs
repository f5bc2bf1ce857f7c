/*
 * Builds a dialog with one grid row per family descriptor, where the user picks a Revit family and
 * type for each from combo boxes filled by FamilyMappingUtils. Row i is tied to descriptor i
 * throughout, and cells are read back by the fixed column indexes. On load the grid is built and
 * filled. When a family is picked, CurrentCellDirtyStateChanged commits the edit so
 * OnCellValueChanged refills that row's type list, with _noCellChangedNotify stopping re-entry.
 * Load Family brings family types into the active document, registers them and refreshes the lists
 * in place. OK records mappings for each complete row whose family and type exist in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.IndexingService;
using Autodesk.FamilyMapping.Mapping;
using Autodesk.FamilyMapping;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.IO;
using BIMConnect.Utils;

namespace BIMConnect
{
    public partial class BIMConnectImportMappingDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Cells are read and cast by these indexes everywhere in the class, so they must match the
        /// column order created in SetUpDataGridView; FAMILY and SYMBOL cells are cast to
        /// DataGridViewComboBoxCell.
        /// </summary>
        private const int TYPE_COL_INDEX = 0;
        private const int SECTION_COL_INDEX = 1;
        private const int CLASS_COL_INDEX = 2;
        private const int FAMILY_COL_INDEX = 3;
        private const int SYMBOL_COL_INDEX = 4;
        /// <summary>
        /// One descriptor per grid row; a row index is used directly as an index into this array,
        /// so rows must never be reordered, added or removed.
        /// </summary>
        FamilyDescriptorArray m_unknownDescriptors = null;
        UIApplication _app = null;
        /// <summary>
        /// Set while OnCellValueChanged runs, so values the handler writes itself do not start
        /// another round of refilling.
        /// </summary>
        bool _noCellChangedNotify = false;

        /// <summary>
        /// InitializeComponent must run first so the resource strings below replace the designer's
        /// captions.
        /// </summary>
        public BIMConnectImportMappingDlg(FamilyDescriptorArray unknownDescriptors, UIApplication app)
        {
            InitializeComponent();
            _app = app;
            _noCellChangedNotify = false;
            m_unknownDescriptors = unknownDescriptors;
            this.Text = BIMConnectResManager.GetString("R155");
            this.buttonOK.Text = BIMConnectResManager.GetString("R131");
            this.buttonCancel.Text = BIMConnectResManager.GetString("R130");
            this.buttonLoadFamily.Text = BIMConnectResManager.GetString("R156");
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.SetUpDataGridView();
            this.PopulateDataGridView(true);
        }

        /// <summary>
        /// Must run before PopulateDataGridView, which assumes five columns, with combo-box cells
        /// at indexes 3 and 4.
        /// </summary>
        private void SetUpDataGridView()
        {
            this.Controls.Add(this.m_dataGridView);

            // This creates the three text columns at indexes 0–2; the two combo-box columns
            // appended below become indexes 3 and 4, matching FAMILY_COL_INDEX and
            // SYMBOL_COL_INDEX.
            m_dataGridView.ColumnCount = 3;
            // The combo editor opens as soon as a cell is entered; together with the dirty-state
            // commit below, a choice takes effect on the first pick.
            m_dataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            m_dataGridView.Name = "m_dataGridView";
            m_dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            m_dataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Raised;
            m_dataGridView.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            m_dataGridView.GridColor = System.Drawing.SystemColors.ActiveBorder;
            m_dataGridView.RowHeadersVisible = false;

            // The dirty-state handler commits each edit at once, which raises CellValueChanged;
            // that is how a family change reaches OnCellValueChanged before the cell is left.
            m_dataGridView.CellValueChanged += new DataGridViewCellEventHandler(OnCellValueChanged);
            m_dataGridView.CurrentCellDirtyStateChanged += new EventHandler(this.CurrentCellDirtyStateChanged);
            m_dataGridView.CellClick += new DataGridViewCellEventHandler(OnCellClick);

            m_dataGridView.Columns[TYPE_COL_INDEX].Name = BIMConnectResManager.GetString("R157");
            m_dataGridView.Columns[TYPE_COL_INDEX].ReadOnly = true;
            m_dataGridView.Columns[TYPE_COL_INDEX].HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.None;
            m_dataGridView.Columns[TYPE_COL_INDEX].HeaderCell.Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            m_dataGridView.Columns[TYPE_COL_INDEX].DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            m_dataGridView.Columns[TYPE_COL_INDEX].SortMode = DataGridViewColumnSortMode.NotSortable;

            m_dataGridView.Columns[SECTION_COL_INDEX].Name = BIMConnectResManager.GetString("R158");
            m_dataGridView.Columns[SECTION_COL_INDEX].ReadOnly = true;
            m_dataGridView.Columns[SECTION_COL_INDEX].HeaderCell.Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            m_dataGridView.Columns[SECTION_COL_INDEX].DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            m_dataGridView.Columns[SECTION_COL_INDEX].SortMode = DataGridViewColumnSortMode.NotSortable;

            m_dataGridView.Columns[CLASS_COL_INDEX].Name = BIMConnectResManager.GetString("R159");
            m_dataGridView.Columns[CLASS_COL_INDEX].ReadOnly = true;
            m_dataGridView.Columns[CLASS_COL_INDEX].HeaderCell.Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            m_dataGridView.Columns[CLASS_COL_INDEX].DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            m_dataGridView.Columns[CLASS_COL_INDEX].SortMode = DataGridViewColumnSortMode.NotSortable;

            DataGridViewComboBoxColumn column = new DataGridViewComboBoxColumn();
            column.Name = BIMConnectResManager.GetString("R160");
            column.AutoComplete = true;
            column.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            column.HeaderCell.Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            column.SortMode = DataGridViewColumnSortMode.NotSortable;
            column.Width = 150;
            // Strings match the List<string> data sources that PopulateDataGridView assigns to
            // each cell.
            column.ValueType = typeof(String);
            m_dataGridView.Columns.Add(column);

            DataGridViewComboBoxColumn column2 = new DataGridViewComboBoxColumn();
            column2.Name = BIMConnectResManager.GetString("R161");
            column2.AutoComplete = true;
            column2.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            column2.HeaderCell.Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            column2.SortMode = DataGridViewColumnSortMode.NotSortable;
            column2.Width = 150;
            column2.ValueType = typeof(String);
            m_dataGridView.Columns.Add(column2);

            m_dataGridView.MultiSelect = false;
        }

        /// <summary>
        /// With bInitialize true, rows are rebuilt from scratch; with false, the existing rows are
        /// refreshed in place, which requires exactly one row per descriptor already, because
        /// rows[i] is indexed directly.
        /// </summary>
        private void PopulateDataGridView(bool bInitialize)
        {
            DataGridViewRowCollection rows = m_dataGridView.Rows;

            // add the data
            if (bInitialize)
            {
                rows.Clear();
            }

            for (int i = 0; i < m_unknownDescriptors.Count; i++)
            {
                string secStd = m_unknownDescriptors[i].SectionStandard;
                string className = m_unknownDescriptors[i].SectionName;
                if (bInitialize)
                {
                    rows.Add(1);
                }
                DataGridViewRow nextRow = rows[i];
                nextRow.Cells[TYPE_COL_INDEX].Value = RevitLinkUtils.SyncObjectType2String(m_unknownDescriptors[i].ObjectType);
                // Column 2 receives SectionStandard and column 1 SectionName; Ok_Button_Click
                // reads them back from the same columns.
                nextRow.Cells[CLASS_COL_INDEX].Value = secStd;
                nextRow.Cells[SECTION_COL_INDEX].Value = className;

                List<string> families;
                List<string> symbols;
                // Each cell gets its own lists, so a row offers only the families and types for
                // its descriptor's object type.
                FamilyMappingUtils.Instance.GetFamiliesAndSymbols(m_unknownDescriptors[i].ObjectType, out families, out symbols);

                DataGridViewComboBoxCell cellCombo = (DataGridViewComboBoxCell)nextRow.Cells[FAMILY_COL_INDEX];
                DataGridViewComboBoxCell cellComboSymbols = (DataGridViewComboBoxCell)nextRow.Cells[SYMBOL_COL_INDEX];
                cellCombo.DataSource = families;
                cellComboSymbols.DataSource = symbols;

                string familyName = FamilyMappingUtils.Instance.GetFamilyName(m_unknownDescriptors[i].ObjectType, className);
                var symbolName = (string)cellComboSymbols.Value;

                // Example: on first open the type cell is empty; if GetFamilyName finds a family
                // for this section name, that family is selected, then a type named like the
                // section name if the list contains one. Otherwise, for example on a refresh where
                // a type is already set, the type list is rebuilt from the current family.
                if (!String.IsNullOrEmpty(familyName) && String.IsNullOrEmpty(symbolName))
                {
                    SetValueInComboBoxCell(cellCombo, familyName);
                    SetValueInComboBoxCell(cellComboSymbols, className);
                }
                else
                {
                    var family = (string)cellCombo.Value;
                    var allSymbols = FamilyMappingUtils.Instance.GetSymbols(m_unknownDescriptors[i].ObjectType, family);
                    if (allSymbols.Count > 0)
                    {
                        // The old value is cleared before the list is swapped, so a type that is
                        // not in the new list is not kept.
                        cellComboSymbols.Value = "";
                        cellComboSymbols.DataSource = allSymbols;
                        // The user's earlier type is kept if the new list still has it; otherwise
                        // the first type is taken.
                        if (allSymbols.Contains(symbolName))
                        {
                            SetValueInComboBoxCell(cellComboSymbols, symbolName);
                        }
                        else
                        {
                            SetValueInComboBoxCell(cellComboSymbols, allSymbols.FirstOrDefault());
                        }
                    }

                }
            }
        }

        private void Ok_Button_Click(object sender, EventArgs e)
        {
            Document doc = RevitLinkUtils.getActiveDocument(_app);

            for (int i = 0; i < m_unknownDescriptors.Count; i++)
            {
                string secStd = (string)m_dataGridView[CLASS_COL_INDEX, i].Value;
                string className = (string)m_dataGridView[SECTION_COL_INDEX, i].Value;
                string revitSectionClass = (string)m_dataGridView[FAMILY_COL_INDEX, i].Value;
                string revitSectionSize = (string)m_dataGridView[SYMBOL_COL_INDEX, i].Value;
                // Searches the whole document for a type whose family name and type name both
                // match; null when that type is not loaded, and the row is then skipped.
                FamilySymbol firstType = new FilteredElementCollector(doc).WherePasses(new ElementClassFilter(typeof(FamilySymbol))).Cast<FamilySymbol>().Where(x => x.Family.Name.Equals(revitSectionClass) && x.Name.Equals(revitSectionSize)).FirstOrDefault();
                // Rows missing a section name, family or type are skipped without notice; the
                // section standard is not checked.
                if (!string.IsNullOrEmpty(className) && !string.IsNullOrEmpty(revitSectionClass) && !string.IsNullOrEmpty(revitSectionSize) && firstType != null)
                {
                    // The two mappings take the same four values in opposite order: standard and
                    // section first for the app mapping, family and type first for the GTC
                    // mapping.
                    MappingUtils.AddAppMapping(secStd, className, revitSectionClass, revitSectionSize, m_unknownDescriptors[i].ObjectType);
                    MappingUtils.AddGTCMapping(revitSectionClass, revitSectionSize, secStd, className, m_unknownDescriptors[i].ObjectType);

                    MappingElement el = new MappingElement(m_unknownDescriptors[i].ObjectType, secStd, className, revitSectionClass, revitSectionSize, firstType.Id);
                    FamilyMappingUtils.Instance.AddType(el);
                }
            }

            // The OK button carries DialogResult.OK, so the caller sees OK after Close.
            Close();
        }

        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_noCellChangedNotify)
                return;

            _noCellChangedNotify = true;

            // Only the two combo columns react; the other columns are read-only.
            switch (e.ColumnIndex)
            {
                case FAMILY_COL_INDEX: FillDataGridCellSymbols(e); break;
                case SYMBOL_COL_INDEX: FillDataGridCellFamilies(e); break;
            }

            _noCellChangedNotify = false;
        }

        /// <summary>
        /// Runs with the change guard set, so writing the family cell here does not trigger a
        /// symbol refill; the write happens only when IsSymbolMapped reports the pair as mapped.
        /// </summary>
        void FillDataGridCellFamilies(DataGridViewCellEventArgs e)
        {
            var revitSectionClass = (string)m_dataGridView[FAMILY_COL_INDEX, e.RowIndex].Value;
            var revitSectionSize = (string)m_dataGridView[SYMBOL_COL_INDEX, e.RowIndex].Value;

            if (FamilyMappingUtils.Instance.IsSymbolMapped(m_unknownDescriptors[e.RowIndex], revitSectionSize, revitSectionClass))
            {
                var cellCombo = m_dataGridView[FAMILY_COL_INDEX, e.RowIndex] as DataGridViewComboBoxCell;
                if (cellCombo != null)
                {
                    SetValueInComboBoxCell(cellCombo, revitSectionClass);
                }
            }
        }

        /// <summary>
        /// Whenever a family is picked, the type list is replaced and its first type is selected;
        /// if the family has no types, the old list and value stay.
        /// </summary>
        void FillDataGridCellSymbols(DataGridViewCellEventArgs e)
        {
            var family = (string)m_dataGridView[e.ColumnIndex, e.RowIndex].Value;
            var allSymbols = FamilyMappingUtils.Instance.GetSymbols(m_unknownDescriptors[e.RowIndex].ObjectType, family);
            if (allSymbols.Count > 0)
            {
                var cellCombo = m_dataGridView[SYMBOL_COL_INDEX, e.RowIndex] as DataGridViewComboBoxCell;
                if (cellCombo != null)
                {
                    cellCombo.Value = "";
                    cellCombo.DataSource = allSymbols;
                    SetValueInComboBoxCell(cellCombo, allSymbols.FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Flow: pick a file, get its type names, let the user choose types, load and register
        /// those, refresh the grid, then auto-fill rows that match the selected rows.
        /// </summary>
        private void LoadFamily_Button_Click(object sender, EventArgs e)
        {
            if (_app == null)
                return;
            string filePath;
            using (OpenFileDialog dlg = GetOpenFileDialog())
            {
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                filePath = dlg.FileName;
            }
            // Remembered so GetOpenFileDialog starts in this folder next time.
            BIMConnectSettings.LastLoadedFamilyPath = Path.GetDirectoryName(filePath);
            Document doc = RevitLinkUtils.getActiveDocument(_app);
            Service indexingServiceObj = new Service(RevitLinkUtils.GetOrCreateUserApplicationPath());
            IReadOnlyList<string> selectedSymbols = new List<string>();
            var allSymbols = FamilyMappingUtils.Instance.GetSymbolNamesFromFile(filePath);
            // When the file yields no type names, the whole family is loaded into the document,
            // named after the file, and the names of the FamilySymbols it created are used
            // instead; invalid ids and non-symbol elements are skipped.
            if (allSymbols.Count == 0)
            {
                List<string> newListSymbols = new List<string>();
                var actualFamilyName = Path.GetFileNameWithoutExtension(filePath);
                var ids = Objects.RevitFamily.LoadEntireFamily(doc, filePath, actualFamilyName, BuiltInCategory.INVALID);
                foreach (var id in ids)
                {
                    if (id == null || id == ElementId.InvalidElementId)
                        continue;
                    var elem = doc.GetElement(id);
                    if (elem != null && elem is FamilySymbol)
                    {
                        var type = (FamilySymbol)elem;
                        newListSymbols.Add(type.Name);
                    }
                }
                allSymbols = newListSymbols;
            }

            // The section names of all descriptors are passed along with the file's type names.
            using (var newForm = new BIMConnectSelectTypes(filePath, allSymbols, m_unknownDescriptors.Select(x => x.SectionName).ToList()))
            {
                if (newForm.ShowDialog() == DialogResult.OK)
                {
                    selectedSymbols = newForm.SelectedSymbols;
                    for (int i = 0; i < selectedSymbols.Count; i++)
                    {
                        var symbolName = selectedSymbols[i];
                        var element = FamilyMappingUtils.Instance.LoadFamilySymbol(doc, filePath, symbolName);
                        if (element != null)
                        {
                            // Registered under FamilyMappingUtils.MissingKey for both the standard
                            // and the section name, with the object type derived from the loaded
                            // symbol.
                            MappingElement el = new MappingElement(RevitLinkUtils.GetSyncObjectTypeFromSymbol(element), FamilyMappingUtils.MissingKey, FamilyMappingUtils.MissingKey, element.Family.Name, symbolName, element.Id);
                            FamilyMappingUtils.Instance.AddType(el);
                            // Called once for each type that loads, always on the same file path.
                            indexingServiceObj.IndexFile(filePath);
                        }
                    }
                }
            }
            // An in-place refresh: rows keep their current family and type while the lists gain
            // the newly loaded entries.
            PopulateDataGridView(false);

            if (selectedSymbols.Count > 0)
            {
                // Only the first selected type is used for auto-filling.
                var selectedSymbolName = selectedSymbols.FirstOrDefault();
                var dataSelCells = m_dataGridView.SelectedCells;
                for (int i = 0; i < dataSelCells.Count; i++)
                {
                    var selCell = dataSelCells[i];
                    var secStd = (string)m_dataGridView[SECTION_COL_INDEX, selCell.RowIndex].Value;
                    var objType = m_unknownDescriptors[selCell.RowIndex].ObjectType;
                    // Example: a selected row whose object type has a family for this type name
                    // leads to every row with that section name being filled; if no family is
                    // found, the row is ignored.
                    var selectedFamilyName = FamilyMappingUtils.Instance.GetFamilyName(objType, selectedSymbolName);
                    if (!string.IsNullOrEmpty(selectedFamilyName))
                    {
                        for (int j = 0; j < m_dataGridView.RowCount; j++)
                        {
                            // Every row whose section name matches a selected row's is filled, not
                            // only the selected row.
                            if (((string)m_dataGridView[SECTION_COL_INDEX, j].Value).CompareTo(secStd) == 0
                                && m_dataGridView[FAMILY_COL_INDEX, j] is DataGridViewComboBoxCell
                                && m_dataGridView[SYMBOL_COL_INDEX, j] is DataGridViewComboBoxCell)
                            {
                                var cbFamilies = (DataGridViewComboBoxCell)m_dataGridView[FAMILY_COL_INDEX, j];
                                var cbSymbols = (DataGridViewComboBoxCell)m_dataGridView[SYMBOL_COL_INDEX, j];
                                // Only rows with no type chosen yet are filled; each value is set
                                // only if its cell's list contains it.
                                if (cbSymbols.Value == null)
                                {
                                    if (cbFamilies.DataSource is List<string>)
                                    {
                                        if (((List<string>)cbFamilies.DataSource).Any(x => x.CompareTo(selectedFamilyName) == 0))
                                        {
                                            SetValueInComboBoxCell(cbFamilies, selectedFamilyName);
                                        }
                                    }

                                    if (cbSymbols.DataSource is List<string>)
                                    {
                                        if (((List<string>)cbSymbols.DataSource).Any(x => x.CompareTo(selectedSymbolName) == 0))
                                        {
                                            SetValueInComboBoxCell(cbSymbols, selectedSymbolName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// FilterIndex is 1-based, so the first filter pair is preselected; the caller disposes the
        /// dialog.
        /// </summary>
        private OpenFileDialog GetOpenFileDialog()
        {
            var ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = BIMConnectResManager.GetString("R162");
            ofd.Title = BIMConnectResManager.GetString("R163");
            ofd.FilterIndex = 1;
            var initialDirectory = BIMConnectSettings.LastLoadedFamilyPath;
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                ofd.InitialDirectory = initialDirectory;
            }

            return ofd;
        }

        private void OnCellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 is the header row, which is ignored.
            if ((e.ColumnIndex == FAMILY_COL_INDEX || e.ColumnIndex == SYMBOL_COL_INDEX) && e.RowIndex >= 0)
            {
                if (!(m_dataGridView[e.ColumnIndex, e.RowIndex] is DataGridViewComboBoxCell))
                    return;

                var cellCombo = (DataGridViewComboBoxCell)m_dataGridView[e.ColumnIndex, e.RowIndex];
                // Clicking an empty combo cell selects its first item; on a family cell, that
                // change refills the row's type list through OnCellValueChanged.
                if (cellCombo.Value == null)
                {
                    var data = (List<string>)cellCombo.DataSource;
                    if (data.Count > 0)
                    {
                        SetValueInComboBoxCell(cellCombo, data[0]);
                    }
                }
            }
        }

        // This event handler manually raises the CellValueChanged event 
        // by calling the CommitEdit method. 
        private void CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Without this, a combo-box choice would be committed only when the cell is left, so
            // the type list would not follow a family pick right away.
            if (m_dataGridView.IsCurrentCellDirty)
            {
                // This fires the cell value changed handler
                m_dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Returns false when the cell has no List&lt;string&gt; source or the item is not in it;
        /// returns true once the item is listed, even if the assignment threw.
        /// </summary>
        bool SetValueInComboBoxCell(DataGridViewComboBoxCell cellCombo, string itemName)
        {
            // This also covers a null DataSource, since the is test is false for null.
            if (!(cellCombo.DataSource is List<string>))
                return false;

            if (cellCombo.DataSource == null)
                return false;

            // A null itemName never matches, because string.CompareTo(null) is positive; for
            // example, FirstOrDefault on an empty list leaves the cell unchanged.
            if (!((List<string>)cellCombo.DataSource).Any(x => x.CompareTo(itemName) == 0))
            {
                return false;
            }

            try
            {
                cellCombo.Value = itemName;
            }
            catch (Exception)
            {
                // Nothing to do with this exception, not find list items in that case
            }
            return true;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            RevitLinkUtils.ShowHelp(this);
        }
    }
}
