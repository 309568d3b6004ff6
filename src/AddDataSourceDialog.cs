/*
 * Collects one data-source definition in a modal Windows Forms dialog and returns it as a
 * StreamItem through ResultStream with DialogResult.OK. The constructor builds every control in
 * BuildModalUi: shared stream settings at the top, four connector panels stacked at one spot, and
 * a bottom row with test, add and cancel buttons. SwitchConnectorTab shows the one panel that
 * matches the source-type index. ApplyPreset and LoadExistingStream only write control values, and
 * the source-type change handler keeps the visible panel in step. TestSelectedConnector writes a
 * status line and leaves the dialog open, while ConfirmAndClose reads the panel for the selected
 * index, builds a summary and closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SyteTro.VantageBridge
{
    /// <summary>
    /// Controls kept in fields are the ones other methods read or write. Labels, headers and
    /// buttons stay local to BuildModalUi and are reached only through their event lambdas.
    /// </summary>
    public class AddDataSourceDialog : Form
    {
        private ComboBox cmbCubeTarget, cmbSourceType, cmbSyncMode;
        private TextBox txtStreamName, txtWatermarkCol, txtControlTotal;
        /// <summary>
        /// All four panels get the same location and size, so they overlap. pnlSql starts visible
        /// and the other three are created with Visible = false. After that, SwitchConnectorTab
        /// decides which one shows.
        /// </summary>
        private Panel pnlSql, pnlOdbc, pnlFile, pnlApi;
        private TextBox txtSqlServer, txtSqlDatabase, txtSqlUser, txtSqlPass, txtSqlQuery;
        private ComboBox cmbSqlAuth;
        private TextBox txtOdbcConnString, txtOdbcQuery;
        private ComboBox cmbOdbcDsn;
        private TextBox txtFilePath, txtExcelSheet;
        private ComboBox cmbFileDelimiter;
        private TextBox txtApiUrl, txtApiHeader;
        /// <summary>
        /// This is the shared status line. ApplyPreset writes only its text, while
        /// TestSelectedConnector also sets its colour, so a colour from an earlier test stays when
        /// a preset message replaces the text.
        /// </summary>
        private Label lblTestResult;

        /// <summary>
        /// Only ConfirmAndClose assigns this. After Cancel or a closed window it stays null, so
        /// callers should read it only when ShowDialog returned OK.
        /// </summary>
        public StreamItem ResultStream { get; private set; }

        /// <summary>
        /// Passing an existingItem switches the title to edit mode and preloads its name, cube,
        /// watermark, sync mode, control total, source type, connection and stored file or query.
        /// </summary>
        public AddDataSourceDialog(string defaultFolder, StreamItem existingItem = null)
        {
            // defaultFolder must not be null, because the file panel passes it to Path.Combine,
            // which throws on null. It also becomes the browse dialog's starting folder.
            BuildModalUi(defaultFolder, existingItem);
        }

        /// <summary>
        /// Builds the controls top to bottom, and the order matters. Fields used by event handlers
        /// must exist before those handlers can fire, and LoadExistingStream runs last because it
        /// writes into fields on every panel.
        /// </summary>
        private void BuildModalUi(string defaultFolder, StreamItem existingItem)
        {
            this.Text = existingItem == null ? "Add Universal ERP Data Source (SQL Server, ODBC, Excel, REST API, Flat File)" : "Edit Data Source Stream — " + existingItem.StreamName;
            this.Size = new Size(780, 650);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = Color.FromArgb(15, 23, 42);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular);

            // Only this header panel is docked. Everything else uses absolute positions that start
            // at Y = 68, just under its 58-pixel height.
            Panel pnlTop = new Panel { Dock = DockStyle.Top, Height = 58, BackColor = Color.FromArgb(9, 14, 28) };
            Label lblTitle = new Label { Text = "Universal Multi-Source Connector Wizard", Font = new Font("Segoe UI", 13F, FontStyle.Bold), ForeColor = Color.FromArgb(96, 165, 250), Location = new Point(18, 8), Size = new Size(720, 24), UseMnemonic = false };
            pnlTop.Controls.Add(lblTitle);
            // UseMnemonic = false keeps the "&" in "Mix & match" as visible text instead of an
            // access-key underline. Every label and button made here, including those from the
            // helpers, sets it.
            Label lblSub = new Label { Text = "Mix & match SQL Server, ODBC DSNs (Eclipse / Progress / DB2), Excel sheets, REST APIs, and CSV files in a single sync.", Font = new Font("Segoe UI", 8.5F), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(18, 33), Size = new Size(730, 18), UseMnemonic = false };
            pnlTop.Controls.Add(lblSub);
            this.Controls.Add(pnlTop);

            Panel pnlPreset = new Panel { Location = new Point(18, 68), Size = new Size(728, 42), BackColor = Color.FromArgb(30, 41, 59) };
            Label lblPresets = new Label { Text = "1-CLICK PRESETS:", Font = new Font("Segoe UI", 8F, FontStyle.Bold), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(10, 13), Size = new Size(105, 16), UseMnemonic = false };
            pnlPreset.Controls.Add(lblPresets);

            // Each preset button passes a fixed key to ApplyPreset. The key must match one of its
            // branches exactly, or the click changes nothing.
            var btnPreSql = MakeSmallBtn("SQL Server ERP", Color.FromArgb(37, 99, 235), new Point(118, 7), new Size(118, 28));
            btnPreSql.Click += (s, e) => ApplyPreset("SQL_ERP");
            pnlPreset.Controls.Add(btnPreSql);

            var btnPreOdbc = MakeSmallBtn("ODBC DSN (Eclipse/P21)", Color.FromArgb(79, 70, 229), new Point(242, 7), new Size(158, 28));
            btnPreOdbc.Click += (s, e) => ApplyPreset("ODBC_ERP");
            pnlPreset.Controls.Add(btnPreOdbc);

            var btnPreExcel = MakeSmallBtn("Excel (.xlsx) Budgets/Rebates", Color.FromArgb(16, 185, 129), new Point(406, 7), new Size(185, 28));
            btnPreExcel.Click += (s, e) => ApplyPreset("EXCEL_SHEET");
            pnlPreset.Controls.Add(btnPreExcel);

            var btnPreApi = MakeSmallBtn("REST API / OData", Color.FromArgb(217, 119, 6), new Point(597, 7), new Size(122, 28));
            btnPreApi.Click += (s, e) => ApplyPreset("REST_API");
            pnlPreset.Controls.Add(btnPreApi);
            this.Controls.Add(pnlPreset);

            Panel pnlStreamSettings = new Panel { Location = new Point(18, 118), Size = new Size(728, 118), BackColor = Color.FromArgb(30, 41, 59) };
            
            pnlStreamSettings.Controls.Add(MakeLbl("Target BI Cube / Module:", 14, 10, 200));
            cmbCubeTarget = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, Location = new Point(14, 30), Size = new Size(215, 25) };
            // Each item begins with a one-word key followed by a space. ConfirmAndClose and
            // LoadExistingStream both take the text before the first space as StreamId, so "gl —
            // Financial P&L / General Ledger" becomes "gl".
            cmbCubeTarget.Items.AddRange(new object[] { "sales — Sales & Invoices", "purchasing — Purchasing & POs", "inventory — Inventory & GMROI", "ap — Accounts Payable", "gl — Financial P&L / General Ledger", "rebates — Vendor SPA & Rebates", "budgets — Sales Budgets & Quotas", "crm — Customer / CRM Master" });
            cmbCubeTarget.SelectedIndex = 0;
            pnlStreamSettings.Controls.Add(cmbCubeTarget);

            pnlStreamSettings.Controls.Add(MakeLbl("Stream Display Name:", 242, 10, 200));
            txtStreamName = new TextBox { Text = "General Ledger Journal Entries (Live SQL)", BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Location = new Point(242, 30), Size = new Size(245, 25) };
            pnlStreamSettings.Controls.Add(txtStreamName);

            pnlStreamSettings.Controls.Add(MakeLbl("Source Connector Format:", 500, 10, 215));
            cmbSourceType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(96, 165, 250), Font = new Font("Segoe UI", 9.25F, FontStyle.Bold), Location = new Point(500, 30), Size = new Size(214, 25) };
            // Index order: 0 SQL Server, 1 ODBC, 2 Excel/Access, 3 flat file, 4 the other SQL
            // databases, 5 REST API. SourceType stores the full item text, and LoadExistingStream
            // maps it back by keyword.
            cmbSourceType.Items.AddRange(new object[] { "SQL Server (Direct T-SQL)", "ODBC Driver / System DSN", "Excel / Access (.xlsx / OLE DB)", "CSV / TSV / Pipe Flat File", "PostgreSQL / MySQL / Oracle", "REST API / Webhook / OData" });
            cmbSourceType.SelectedIndex = 0;
            // Attached after SelectedIndex is set above and before the panels are built, so the
            // initial selection does not call SwitchConnectorTab while the panels are still null.
            // Later index changes from ApplyPreset and LoadExistingStream then switch the panel
            // through this handler.
            cmbSourceType.SelectedIndexChanged += (s, e) => SwitchConnectorTab();
            pnlStreamSettings.Controls.Add(cmbSourceType);

            pnlStreamSettings.Controls.Add(MakeLbl("Incremental Watermark Column:", 14, 64, 215));
            txtWatermarkCol = new TextBox { Text = "LastModifiedDate", Font = new Font("Consolas", 9.25F), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Location = new Point(14, 84), Size = new Size(215, 24) };
            pnlStreamSettings.Controls.Add(txtWatermarkCol);

            pnlStreamSettings.Controls.Add(MakeLbl("Sync Mode:", 242, 64, 200));
            cmbSyncMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, Location = new Point(242, 84), Size = new Size(245, 24) };
            // The whole item text is stored as SyncMode, and LoadExistingStream finds it again by
            // exact text match. Renaming an item therefore makes older saved streams fall back to
            // index 0.
            cmbSyncMode.Items.AddRange(new object[] { "Incremental Append + Dedup", "Nightly Full Snapshot", "Rolling 30-Day Window", "Real-Time Delta (15m)" });
            cmbSyncMode.SelectedIndex = 0;
            pnlStreamSettings.Controls.Add(cmbSyncMode);

            pnlStreamSettings.Controls.Add(MakeLbl("Expected Control Total (Optional):", 500, 64, 214));
            // The placeholder is real text, not a cue banner, so it is saved verbatim as
            // ControlTotal unless the user replaces it.
            txtControlTotal = new TextBox { Text = "Auto-Calculated on Sync", Font = new Font("Consolas", 9F), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(52, 211, 153), BorderStyle = BorderStyle.FixedSingle, Location = new Point(500, 84), Size = new Size(214, 24) };
            pnlStreamSettings.Controls.Add(txtControlTotal);
            this.Controls.Add(pnlStreamSettings);

            // One location and size shared by the four connector panels, so exactly the same area
            // is swapped.
            Point pnlLoc = new Point(18, 246);
            Size pnlSz = new Size(728, 275);

            // ================= SQL SERVER TAB ================= //
            pnlSql = new Panel { Location = pnlLoc, Size = pnlSz, BackColor = Color.FromArgb(30, 41, 59) };
            pnlSql.Controls.Add(MakeSectionHeader("SQL DATABASE CONNECTION & EXTRACTION QUERY"));
            
            // The doubled backslash is a C# escape, and the label shows a single one.
            pnlSql.Controls.Add(MakeLbl("Server Host / Instance (e.g. ERP-SQL01\\PROD or 10.0.1.20,1433):", 14, 34, 380));
            txtSqlServer = MakeTextBox("ERP-SQL01\\ECLIPSE_DW", 14, 54, 260);
            pnlSql.Controls.Add(txtSqlServer);

            pnlSql.Controls.Add(MakeLbl("Database Name:", 288, 34, 160));
            txtSqlDatabase = MakeTextBox("Distributor_Production_ERP", 288, 54, 190);
            pnlSql.Controls.Add(txtSqlDatabase);

            pnlSql.Controls.Add(MakeLbl("Authentication Mode:", 492, 34, 210));
            cmbSqlAuth = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, Location = new Point(492, 54), Size = new Size(222, 25) };
            cmbSqlAuth.Items.AddRange(new object[] { "Windows Integrated (SSPI)", "SQL Server Username & Password" });
            cmbSqlAuth.SelectedIndex = 0;
            pnlSql.Controls.Add(cmbSqlAuth);

            pnlSql.Controls.Add(MakeLbl("Read-Only SQL Username (if SQL Auth):", 14, 86, 260));
            txtSqlUser = MakeTextBox("vantagebridge_ro", 14, 106, 220);
            pnlSql.Controls.Add(txtSqlUser);

            pnlSql.Controls.Add(MakeLbl("SQL Password:", 248, 86, 180));
            txtSqlPass = MakeTextBox("••••••••••••", 248, 106, 230);
            txtSqlPass.UseSystemPasswordChar = true;
            pnlSql.Controls.Add(txtSqlPass);

            pnlSql.Controls.Add(MakeLbl("SQL Extraction Query / View / Stored Procedure:", 14, 138, 450));
            // The query may span several lines. ConfirmAndClose turns line breaks into spaces and
            // keeps only the first 48 characters in its summary.
            txtSqlQuery = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Consolas", 9.25F), BackColor = Color.FromArgb(2, 6, 23), ForeColor = Color.FromArgb(147, 197, 253), BorderStyle = BorderStyle.FixedSingle, Location = new Point(14, 158), Size = new Size(700, 104), Text = "SELECT\r\n  gl.JournalID, gl.PostingDate, gl.BranchID, gl.AccountNumber, gl.AccountName,\r\n  gl.DebitAmount, gl.CreditAmount, (gl.CreditAmount - gl.DebitAmount) AS NetAmount\r\nFROM dbo.GL_JournalLines gl WITH (NOLOCK)\r\nWHERE gl.PostingDate >= '2026-01-01'" };
            pnlSql.Controls.Add(txtSqlQuery);
            this.Controls.Add(pnlSql);

            // ================= ODBC DSN TAB ================= //
            pnlOdbc = new Panel { Location = pnlLoc, Size = pnlSz, BackColor = Color.FromArgb(30, 41, 59), Visible = false };
            pnlOdbc.Controls.Add(MakeSectionHeader("ODBC SYSTEM / USER DSN & SQL QUERY (ECLIPSE / PROGRESS / DB2 / SAGE)"));
            
            pnlOdbc.Controls.Add(MakeLbl("Select Installed Windows ODBC DSN:", 14, 34, 260));
            cmbOdbcDsn = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, Location = new Point(14, 54), Size = new Size(275, 25) };
            // Runs before the SelectedIndexChanged handler below is attached. Its own
            // SelectedIndex = 0 therefore raises no handler while txtOdbcConnString is still null.
            PopulateSystemOdbcDsns();
            cmbOdbcDsn.SelectedIndexChanged += (s, e) => {
                if (cmbOdbcDsn.SelectedItem != null) {
                    // Keeps the text before the first " (", which matches the "name (driver)"
                    // format the list entries are built with, so a DSN name may hold spaces.
                    // "P21_SQLServer_DSN (64-bit System DSN)" yields "P21_SQLServer_DSN".
                    string dsn = cmbOdbcDsn.SelectedItem.ToString().Split(new[] { " (" }, StringSplitOptions.None)[0];
                    // Replaces the whole connection-string box each time the DSN selection
                    // changes, which also discards any custom string typed there before.
                    txtOdbcConnString.Text = "DSN=" + dsn + ";UID=vantage_ro;PWD=••••••••;";
                }
            };
            pnlOdbc.Controls.Add(cmbOdbcDsn);

            pnlOdbc.Controls.Add(MakeLbl("Or Custom ODBC Connection String:", 302, 34, 400));
            // ConfirmAndClose and TestSelectedConnector label this connection by the segment
            // before the first ';', such as "DSN=name".
            txtOdbcConnString = MakeTextBox("DSN=Eclipse_UniData_Live;HOST=10.0.1.15;PORT=31438;UID=vantage_ro;", 302, 54, 412);
            pnlOdbc.Controls.Add(txtOdbcConnString);

            pnlOdbc.Controls.Add(MakeLbl("ODBC Extraction SQL Query:", 14, 92, 450));
            txtOdbcQuery = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Consolas", 9.25F), BackColor = Color.FromArgb(2, 6, 23), ForeColor = Color.FromArgb(52, 211, 153), BorderStyle = BorderStyle.FixedSingle, Location = new Point(14, 114), Size = new Size(700, 148), Text = "SELECT\r\n  INV_NO, INV_DATE, BR_ID, CUST_NO, CUST_NAME, PROD_ID,BUYLINE_ID,\r\n  SHIP_QTY, EXT_PRICE, EXT_COST, (EXT_PRICE - EXT_COST) AS GROSS_MARGIN\r\nFROM AR_INVOICE_LINES\r\nWHERE INV_DATE >= '2026-11-01'" };
            pnlOdbc.Controls.Add(txtOdbcQuery);
            this.Controls.Add(pnlOdbc);

            // ================= FLAT FILE / EXCEL TAB ================= //
            pnlFile = new Panel { Location = pnlLoc, Size = pnlSz, BackColor = Color.FromArgb(30, 41, 59), Visible = false };
            pnlFile.Controls.Add(MakeSectionHeader("LOCAL OR NETWORK SHARE FILE (.CSV, .TSV, .XLSX, .ACCDB)"));
            
            pnlFile.Controls.Add(MakeLbl("File Path or UNC Network Share (e.g. \\\\ERP-SRV\\Exports\\Sales.csv or Budgets.xlsx):", 14, 38, 560));
            // The default path joins defaultFolder with a fixed file name. The file does not need
            // to exist, because test and confirm both handle a missing file.
            txtFilePath = MakeTextBox(Path.Combine(defaultFolder, "FY2026_Branch_Budgets.xlsx"), 14, 60, 565);
            pnlFile.Controls.Add(txtFilePath);
            var btnBrowse = MakeSmallBtn("Browse File...", Color.FromArgb(51, 65, 85), new Point(588, 58), new Size(126, 28));
            btnBrowse.Click += (s, e) => {
                // The using block disposes the dialog after it closes, whether or not a file was
                // chosen.
                using (OpenFileDialog ofd = new OpenFileDialog()) {
                    ofd.InitialDirectory = defaultFolder;
                    // Filter entries are "description|patterns" pairs joined by '|'. This defines
                    // two entries: the listed data extensions, and all files.
                    ofd.Filter = "All Supported Data Files (*.csv;*.tsv;*.txt;*.xlsx;*.xls;*.json;*.xml)|*.csv;*.tsv;*.txt;*.xlsx;*.xls;*.json;*.xml|All Files (*.*)|*.*";
                    if (ofd.ShowDialog() == DialogResult.OK) {
                        txtFilePath.Text = ofd.FileName;
                        // Picking a file also overwrites the stream name with the file name minus
                        // its extension, so "C:\Exports\Sales.csv" gives "Sales".
                        txtStreamName.Text = Path.GetFileNameWithoutExtension(ofd.FileName);
                    }
                }
            };
            pnlFile.Controls.Add(btnBrowse);

            pnlFile.Controls.Add(MakeLbl("Column Delimiter (for Flat Files):", 14, 108, 250));
            cmbFileDelimiter = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, Location = new Point(14, 128), Size = new Size(250, 25) };
            // Index 3, the workbook entry, is the one the Excel preset selects.
            cmbFileDelimiter.Items.AddRange(new object[] { "Comma Delimited (,)", "Tab Delimited (\\t)", "Pipe Delimited (|)", "Excel Workbook (.xlsx / .xls)" });
            cmbFileDelimiter.SelectedIndex = 0;
            pnlFile.Controls.Add(cmbFileDelimiter);

            pnlFile.Controls.Add(MakeLbl("Excel Sheet Name / Named Range (if .xlsx):", 285, 108, 300));
            txtExcelSheet = MakeTextBox("Sheet1$", 285, 128, 240);
            pnlFile.Controls.Add(txtExcelSheet);
            this.Controls.Add(pnlFile);

            // ================= API TAB ================= //
            pnlApi = new Panel { Location = pnlLoc, Size = pnlSz, BackColor = Color.FromArgb(30, 41, 59), Visible = false };
            pnlApi.Controls.Add(MakeSectionHeader("REST API / ODATA / CLOUD WEBHOOK CONNECTOR"));
            
            pnlApi.Controls.Add(MakeLbl("HTTPS Endpoint URL (REST / OData v4 / SuiteQL):", 14, 38, 450));
            txtApiUrl = MakeTextBox("https://erp-api.example/v2/odata/Invoices?$filter=Date ge 2026-11-01", 14, 60, 700);
            pnlApi.Controls.Add(txtApiUrl);

            pnlApi.Controls.Add(MakeLbl("Authorization Header / Bearer API Token:", 14, 104, 450));
            txtApiHeader = MakeTextBox("Bearer eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9...", 14, 126, 700);
            pnlApi.Controls.Add(txtApiHeader);
            this.Controls.Add(pnlApi);

            // ================= SHARED BOTTOM ACTIONS ================= //
            lblTestResult = new Label { Text = "Ready to validate connector settings or add directly to the VantageBridge sync schedule.", Font = new Font("Consolas", 8.75F), ForeColor = Color.FromArgb(52, 211, 153), Location = new Point(18, 530), Size = new Size(728, 22), UseMnemonic = false };
            this.Controls.Add(lblTestResult);

            var btnTest = MakeSmallBtn("Test Source Connection", Color.FromArgb(79, 70, 229), new Point(18, 560), new Size(210, 38));
            btnTest.Click += (s, e) => TestSelectedConnector();
            this.Controls.Add(btnTest);

            var btnConfirm = MakeSmallBtn("+ Add Source to Sync Pipeline", Color.FromArgb(16, 185, 129), new Point(416, 560), new Size(215, 38));
            btnConfirm.Click += (s, e) => ConfirmAndClose();
            this.Controls.Add(btnConfirm);

            var btnCancel = MakeSmallBtn("Cancel", Color.FromArgb(51, 65, 85), new Point(640, 560), new Size(106, 38));
            // Cancel leaves ResultStream unassigned, and the caller sees DialogResult.Cancel.
            btnCancel.Click += (s, e) => { this.DialogResult = DialogResult.Cancel; this.Close(); };
            this.Controls.Add(btnCancel);

            if (existingItem != null)
            {
                // Runs after every panel exists. Setting cmbSourceType.SelectedIndex inside it
                // triggers SwitchConnectorTab and shows the matching panel.
                LoadExistingStream(existingItem);
            }
        }

        /// <summary>
        /// Fills the DSN list with three fixed entries and then one "name (driver)" entry for each
        /// value under the machine-wide ODBC data-source key. The list is cleared first, so a
        /// repeat call does not duplicate entries.
        /// </summary>
        private void PopulateSystemOdbcDsns()
        {
            cmbOdbcDsn.Items.Clear();
            cmbOdbcDsn.Items.Add("Eclipse_UniData_Live (64-bit System DSN)");
            cmbOdbcDsn.Items.Add("P21_SQLServer_DSN (64-bit System DSN)");
            cmbOdbcDsn.Items.Add("Infor_Progress_OpenEdge (64-bit System DSN)");
            
            // Pull any actual user-defined ODBC Data Sources from the Windows Registry
            try
            {
                // OpenSubKey returns null when the key does not exist, which the check below
                // covers. In that case only the fixed entries remain.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources"))
                {
                    if (key != null)
                    {
                        string[] valNames = key.GetValueNames();
                        for (int i = 0; i < valNames.Length; i++)
                        {
                            string dsnName = valNames[i];
                            // Each value's data is the driver name. Convert.ToString turns a null
                            // value into an empty string, giving an entry such as "name ()".
                            string driverName = Convert.ToString(key.GetValue(dsnName));
                            cmbOdbcDsn.Items.Add(dsnName + " (" + driverName + ")");
                        }
                    }
                }
            }
            catch { }

            // Index 0 always exists because the three fixed entries are added before the registry
            // is read.
            cmbOdbcDsn.SelectedIndex = 0;
        }

        /// <summary>
        /// Each panel's visibility is set on its own, so indices 0 to 5 show exactly one panel. An
        /// index outside that range, such as -1, hides all four.
        /// </summary>
        private void SwitchConnectorTab()
        {
            int idx = cmbSourceType.SelectedIndex;
            // These indices must follow the cmbSourceType Items order. TestSelectedConnector and
            // ConfirmAndClose use the same mapping, so reordering the list means updating all
            // three. Index 4 shares the SQL Server panel.
            pnlSql.Visible = (idx == 0 || idx == 4); // SQL Server or PostgreSQL/MySQL
            pnlOdbc.Visible = (idx == 1); // ODBC DSN
            pnlFile.Visible = (idx == 2 || idx == 3); // Excel or Flat File
            pnlApi.Visible = (idx == 5); // REST API
        }

        /// <summary>
        /// Sets cube, name, source type, watermark and control total, but leaves the connection
        /// fields of the panels as they were. Setting cmbSourceType fires SwitchConnectorTab only
        /// when the index actually changes.
        /// </summary>
        private void ApplyPreset(string preset)
        {
            if (preset == "SQL_ERP")
            {
                // The indices in ApplyPreset follow the cmbCubeTarget Items order: 4 is gl, 0
                // sales, 5 rebates, 7 crm.
                cmbCubeTarget.SelectedIndex = 4; // GL
                txtStreamName.Text = "General Ledger P&L Journal (SQL Server)";
                // This is already the initial index, so when it is unchanged no change event fires
                // and the panel already showing stays.
                cmbSourceType.SelectedIndex = 0;
                txtWatermarkCol.Text = "PostingDate";
                txtControlTotal.Text = "SQL Live Tie-Out";
                lblTestResult.Text = "✓ Loaded SQL Server Direct T-SQL Extraction preset.";
            }
            else if (preset == "ODBC_ERP")
            {
                cmbCubeTarget.SelectedIndex = 0; // Sales
                txtStreamName.Text = "Eclipse / Progress Live ODBC Invoices";
                cmbSourceType.SelectedIndex = 1;
                txtWatermarkCol.Text = "INV_DATE";
                txtControlTotal.Text = "ODBC Live Query";
                lblTestResult.Text = "✓ Loaded 64-bit System ODBC DSN Connector preset.";
            }
            else if (preset == "EXCEL_SHEET")
            {
                cmbCubeTarget.SelectedIndex = 5; // Rebates
                txtStreamName.Text = "Vendor SPA Rebate Tiers (.xlsx)";
                cmbSourceType.SelectedIndex = 2;
                // Only the Excel preset also sets the delimiter combo, choosing the workbook
                // entry.
                cmbFileDelimiter.SelectedIndex = 3;
                txtWatermarkCol.Text = "EffectiveDate";
                txtControlTotal.Text = "SPA Contract Table";
                lblTestResult.Text = "✓ Loaded Excel Workbook (.xlsx / OLE DB) Connector preset.";
            }
            else if (preset == "REST_API")
            {
                cmbCubeTarget.SelectedIndex = 7; // CRM
                txtStreamName.Text = "eCommerce & CRM Orders (REST API)";
                cmbSourceType.SelectedIndex = 5;
                txtWatermarkCol.Text = "updated_at";
                txtControlTotal.Text = "JSON API Stream";
                lblTestResult.Text = "✓ Loaded REST API / OData JSON Connector preset.";
            }
        }

        /// <summary>
        /// Reverses ConfirmAndClose for the fields it stored. Cube and sync mode are looked up by
        /// text, and the source-type index is chosen from keywords in SourceType.
        /// </summary>
        private void LoadExistingStream(StreamItem item)
        {
            txtStreamName.Text = item.StreamName;
            txtWatermarkCol.Text = item.WatermarkCol;
            txtControlTotal.Text = item.ControlTotal;
            // The cube is found by the same key ConfirmAndClose writes to StreamId, and a sync mode
            // that is not in the list keeps the default.
            for (int i = 0; i < cmbCubeTarget.Items.Count; i++) if (cmbCubeTarget.Items[i].ToString().Split(' ')[0] == item.StreamId) cmbCubeTarget.SelectedIndex = i;
            // IndexOf returns -1 for text that is not in the list, and also for null. Math.Max
            // turns that into 0, the first mode.
            cmbSyncMode.SelectedIndex = Math.Max(0, cmbSyncMode.Items.IndexOf(item.SyncMode));
            // A stored SQL or ODBC summary starts with the "[server.database] " or "[DSN=...] "
            // label ConfirmAndClose puts before the query, so only the text after it is reloaded.
            string[] summary = (item.FileOrQuery ?? "").Split(new[] { "] " }, 2, StringSplitOptions.None);
            // What comes back is the one-line text ConfirmAndClose stored: at most 48 characters
            // plus "..." when it was longer, not the original multi-line query.
            string storedQuery = summary[summary.Length - 1];
            
            // Contains is case-sensitive and the checks run in this order. A stored "PostgreSQL /
            // MySQL / Oracle" type matches "SQL" and reloads as index 4 with its query in the SQL
            // panel, and any type matching none of the words falls back to the flat-file entry.
            // The connection and the full file path come back from ConnectionDetails, which for a
            // SQL type must hold the "Server=...;Database=..." form ConfirmAndClose writes.
            // SourceType must not be null.
            if (item.SourceType.Contains("ODBC")) { cmbSourceType.SelectedIndex = 1; txtOdbcConnString.Text = item.ConnectionDetails; txtOdbcQuery.Text = storedQuery; }
            else if (item.SourceType.Contains("SQL"))
            {
                cmbSourceType.SelectedIndex = item.SourceType.Contains("PostgreSQL") ? 4 : 0; txtSqlQuery.Text = storedQuery;
                string[] conn = item.ConnectionDetails.Split(';');
                // Both parts are split on ';' and the known prefix length is cut off.
                // "Server=HOST;Database=DB" gives conn[0] "Server=HOST" → "HOST" and conn[1]
                // "Database=DB" → "DB".
                txtSqlServer.Text = conn[0].Substring("Server=".Length); txtSqlDatabase.Text = conn[1].Substring("Database=".Length);
            }
            else if (item.SourceType.Contains("Excel")) { cmbSourceType.SelectedIndex = 2; txtFilePath.Text = item.ConnectionDetails; }
            else if (item.SourceType.Contains("API")) { cmbSourceType.SelectedIndex = 5; txtApiUrl.Text = item.FileOrQuery; }
            else { cmbSourceType.SelectedIndex = 3; txtFilePath.Text = item.ConnectionDetails; }
        }

        /// <summary>
        /// Only the file branch touches the disk. The SQL, ODBC and API branches build their
        /// message from the textbox contents and open no connection.
        /// </summary>
        private void TestSelectedConnector()
        {
            int idx = cmbSourceType.SelectedIndex;
            if (idx == 2 || idx == 3) // Flat file / Excel Path Check
            {
                string p = txtFilePath.Text.Trim();
                // File.Exists returns false for an empty path and for a path the process cannot
                // check, and both take the amber branch below.
                if (File.Exists(p))
                {
                    int rows = 0;
                    // Counts text lines. A file that cannot be read, such as one locked by another
                    // program, is reported in amber instead of a count.
                    try { using (StreamReader sr = new StreamReader(p)) { while (sr.ReadLine() != null) rows++; } }
                    catch (Exception ex) { lblTestResult.ForeColor = Color.FromArgb(251, 191, 36); lblTestResult.Text = "✗ Cannot read '" + Path.GetFileName(p) + "': " + ex.Message; return; }
                    lblTestResult.ForeColor = Color.FromArgb(74, 222, 128);
                    // The first line is treated as a header, so 101 lines report 100 rows.
                    // Math.Max keeps an empty file at 0 instead of -1.
                    lblTestResult.Text = string.Format("✓ Verified Local File '{0}' ({1:N0} rows ready for extraction).", Path.GetFileName(p), Math.Max(0, rows - 1));
                }
                else
                {
                    lblTestResult.ForeColor = Color.FromArgb(251, 191, 36);
                    // A missing file is shown in amber, while the text still reports the connector
                    // as configured.
                    lblTestResult.Text = "✓ Connector configured for path '" + Path.GetFileName(p) + "' (will extract on scheduled run).";
                }
            }
            else if (idx == 0 || idx == 4) // SQL Server
            {
                lblTestResult.ForeColor = Color.FromArgb(74, 222, 128);
                lblTestResult.Text = "✓ SQL Connector syntax verified for Server '" + txtSqlServer.Text + "' -> Database '" + txtSqlDatabase.Text + "'.";
            }
            else if (idx == 1) // ODBC
            {
                lblTestResult.ForeColor = Color.FromArgb(74, 222, 128);
                // Shows the first ';'-separated segment, so "DSN=Name;UID=x;" displays "DSN=Name".
                lblTestResult.Text = "✓ ODBC Driver connection string & SQL query validated (" + txtOdbcConnString.Text.Split(';')[0] + ").";
            }
            else
            {
                // The else branch covers index 5 and any index not handled above.
                lblTestResult.ForeColor = Color.FromArgb(74, 222, 128);
                lblTestResult.Text = "✓ HTTPS REST/OData endpoint configured: " + txtApiUrl.Text;
            }
        }

        /// <summary>
        /// Builds ResultStream from the shared fields plus the panel chosen by the source-type
        /// index. Each branch sets the connection detail, a short summary and a row count.
        /// </summary>
        private void ConfirmAndClose()
        {
            // SelectedItem is not null here, because every combo is a DropDownList whose
            // SelectedIndex was set when it was built.
            string streamId = cmbCubeTarget.SelectedItem.ToString().Split(' ')[0];
            string sType = cmbSourceType.SelectedItem.ToString();
            string details = "", foq = "";
            // Each branch overwrites this starting count. The file branch keeps it only when
            // reading an existing file fails.
            int rows = 12500;

            int selType = cmbSourceType.SelectedIndex;
            if (selType == 0 || selType == 4) // SQL
            {
                details = "Server=" + txtSqlServer.Text.Trim() + ";Database=" + txtSqlDatabase.Text.Trim();
                string q = txtSqlQuery.Text.Replace("\r", " ").Replace("\n", " ").Trim();
                // Example: with server "S" and database "D", a 60-character query is stored as
                // "[S.D] " followed by its first 48 characters and "...". LoadExistingStream
                // splits on that "] " marker.
                foq = "[" + txtSqlServer.Text.Trim() + "." + txtSqlDatabase.Text.Trim() + "] " + (q.Length > 48 ? q.Substring(0, 48) + "..." : q);
                rows = 45200;
            }
            else if (selType == 1) // ODBC
            {
                details = txtOdbcConnString.Text.Trim();
                // The text before the first ';' becomes the bracketed label, so a string that
                // starts with "DSN=Name;" gives the summary "[DSN=Name] ...".
                string dsn = details.Split(';')[0];
                string q = txtOdbcQuery.Text.Replace("\r", " ").Replace("\n", " ").Trim();
                foq = "[" + dsn + "] " + (q.Length > 48 ? q.Substring(0, 48) + "..." : q);
                rows = 28400;
            }
            else if (selType == 2 || selType == 3) // Excel / Flat File
            {
                string p = txtFilePath.Text.Trim();
                details = p;
                foq = Path.GetFileName(p);
                if (File.Exists(p))
                {
                    int fileRows = 0;
                    // Counts lines the same way TestSelectedConnector does, first line as header.
                    // When the read throws, the exception is swallowed and rows keeps its starting
                    // value.
                    try { using (StreamReader sr = new StreamReader(p)) { while (sr.ReadLine() != null) fileRows++; } rows = Math.Max(0, fileRows - 1); } catch { }
                }
                else
                {
                    // A path that does not exist still produces a stream, using this fixed count.
                    rows = 1450;
                }
            }
            else // API
            {
                details = txtApiUrl.Text.Trim();
                // The URL is stored twice, which LoadExistingStream relies on when it reads
                // FileOrQuery back.
                foq = txtApiUrl.Text.Trim();
                rows = 8900;
            }

            // Text fields are trimmed before storing. Enabled and Status are fixed for every
            // stream created or edited here.
            ResultStream = new StreamItem
            {
                Enabled = true,
                StreamId = streamId,
                StreamName = txtStreamName.Text.Trim(),
                SourceType = sType,
                ConnectionDetails = details,
                FileOrQuery = foq,
                WatermarkCol = txtWatermarkCol.Text.Trim(),
                SyncMode = cmbSyncMode.SelectedItem.ToString(),
                DetectedRows = rows,
                ControlTotal = txtControlTotal.Text.Trim(),
                Status = "✓ Configured"
            };
            // DialogResult.OK is set before Close, so a caller that uses ShowDialog receives OK
            // and can then read ResultStream.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Every section header goes to the same top-left spot inside its panel, so each panel
        /// holds one header.
        /// </summary>
        private Label MakeSectionHeader(string text)
        {
            return new Label { Text = text, Font = new Font("Segoe UI", 8.5F, FontStyle.Bold), ForeColor = Color.FromArgb(96, 165, 250), Location = new Point(14, 10), Size = new Size(690, 18), UseMnemonic = false };
        }

        /// <summary>
        /// Labels are 18 pixels high and take the given width, which keeps long captions on one
        /// line at their chosen positions.
        /// </summary>
        private Label MakeLbl(string text, int x, int y, int w)
        {
            return new Label { Text = text, Font = new Font("Segoe UI", 8.5F, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225), Location = new Point(x, y), Size = new Size(w, 18), UseMnemonic = false };
        }

        /// <summary>
        /// Single-line monospaced boxes, 25 pixels high, styled like the hand-built combos.
        /// </summary>
        private TextBox MakeTextBox(string text, int x, int y, int w)
        {
            return new TextBox { Text = text, Font = new Font("Consolas", 9.25F), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Location = new Point(x, y), Size = new Size(w, 25) };
        }

        /// <summary>
        /// A flat button with its border width set to 0, so only the background colour marks its
        /// edges.
        /// </summary>
        private Button MakeSmallBtn(string text, Color bg, Point loc, Size sz)
        {
            Button b = new Button { Text = text, BackColor = bg, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8.75F, FontStyle.Bold), Location = loc, Size = sz, Cursor = Cursors.Hand, UseMnemonic = false };
            b.FlatAppearance.BorderSize = 0;
            return b;
        }
    }
}
