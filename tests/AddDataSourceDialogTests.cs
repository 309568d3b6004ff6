/*
 * Tests drive a real modal dialog through DialogDriver: each test fills in or clicks controls
 * inside Run, then checks the resulting StreamItem or the state of the controls. The static
 * constructor points Mono's registry at a per-run temp folder and seeds one machine DSN before any
 * dialog exists, so the ODBC list has known contents. WriteCsv puts sample flat files in that same
 * folder, which is also passed to every dialog. Add covers the common path of filling the form and
 * clicking confirm, and it requires the dialog to close with OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SyteTro.VantageBridge.Tests
{
    public class AddDataSourceDialogTests
    {
        /// <summary>
        /// Click matches button text exactly, so these must equal the dialog's captions character
        /// for character.
        /// </summary>
        private const string Confirm = "+ Add Source to Sync Pipeline";
        private const string TestConnection = "Test Source Connection";
        /// <summary>
        /// These are the TestResult colours the dialog uses for a verified result (green) and a
        /// deferred one (amber).
        /// </summary>
        private static readonly Color Green = Color.FromArgb(74, 222, 128);
        private static readonly Color Amber = Color.FromArgb(251, 191, 36);
        /// <summary>
        /// The Guid gives every run its own folder, so CSV files and registry contents from earlier
        /// runs never reach this one.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "vantagebridge-tests-" + Guid.NewGuid().ToString("N"));

        static AddDataSourceDialogTests()
        {
            // Mono keeps HKLM in files under MONO_REGISTRY_PATH; this runs before the first dialog
            // reads the DSN list, so the tests see this machine DSN and no others.
            Directory.CreateDirectory(Folder);
            // This must be set before the first Registry access in the process, or Mono reads its
            // default registry location instead.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources"))
            {
                // The value name is the DSN and the value is its driver; the ODBC list test
                // expects it shown after the built-in entries as "name (driver)".
                key.SetValue("Sales DW", "ODBC Driver 17 for SQL Server");
            }
        }

        /// <summary>
        /// The line count includes the header: 4 gives "Id,Amount" plus rows 1 to 3, so a dialog
        /// that skips the header reports 3 rows.
        /// </summary>
        private static string WriteCsv(string name, int lines)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllLines(path, Enumerable.Range(0, lines).Select(i => i == 0 ? "Id,Amount" : i + ",10.00"));
            return path;
        }

        // The SQL, ODBC, file and API panel that each source type index shows.
        private static readonly int[] PanelOf = { 0, 1, 2, 2, 0, 3 };

        /// <summary>
        /// This returns the indices, 0 to 3, of visible connector panels; callers compare it with a
        /// one-element array, so exactly one panel may be visible.
        /// </summary>
        private static int[] VisiblePanels(DialogDriver d)
        {
            return Enumerable.Range(0, 4).Where(i => d.ConnectorPanels[i].Visible).ToArray();
        }

        /// <summary>
        /// If Confirm does not close the dialog with OK, for example because validation fails, Run
        /// closes it and the OK assertion fails.
        /// </summary>
        private static StreamItem Add(Action<DialogDriver> fill)
        {
            var d = new DialogDriver(Folder);
            Assert.Equal(DialogResult.OK, d.Run(() => { fill(d); d.Click(Confirm); }));
            return d.Dialog.ResultStream;
        }

        /// <summary>
        /// Each CR and each LF becomes one space, and a long query is cut after 48 characters with
        /// "..." added: the first case's 31 characters up to the column list, plus "FROM
        /// dbo.GL_Journ", give 48. A short query is kept whole.
        /// </summary>
        [Theory]
        [InlineData(0, "SQL Server (Direct T-SQL)", "SELECT JournalID, PostingDate\r\nFROM dbo.GL_JournalLines\r\nWHERE PostingDate >= '2026-01-01'", "SELECT JournalID, PostingDate  FROM dbo.GL_Journ...")]
        [InlineData(4, "PostgreSQL / MySQL / Oracle", "SELECT * FROM gl_lines", "SELECT * FROM gl_lines")]
        public void AddSqlSourceBuildsStreamFromTheForm(int sourceIndex, string sourceType, string query, string summary)
        {
            // Only the form fields are set, so the bracketed server and database prefix comes from
            // the dialog's default SQL connection.
            StreamItem item = Add(d =>
            {
                d.Cube.SelectedIndex = 4;
                // The surrounding spaces check that the stream name is trimmed.
                d.StreamName.Text = " GL Journal ";
                d.SourceType.SelectedIndex = sourceIndex;
                d.SqlQuery.Text = query;
                d.WatermarkCol.Text = "PostingDate";
                d.ControlTotal.Text = "1,024,500.00";
            });

            Assert.True(item.Enabled);
            Assert.Equal("gl", item.StreamId);
            Assert.Equal("GL Journal", item.StreamName);
            Assert.Equal(sourceType, item.SourceType);
            Assert.Equal(@"Server=ERP-SQL01\ECLIPSE_DW;Database=Distributor_Production_ERP", item.ConnectionDetails);
            Assert.Equal(@"[ERP-SQL01\ECLIPSE_DW.Distributor_Production_ERP] " + summary, item.FileOrQuery);
            Assert.Equal("PostingDate", item.WatermarkCol);
            Assert.Equal("Incremental Append + Dedup", item.SyncMode);
            // The stream id, row count and status are the dialog's own values for this form; the
            // test pins them rather than deriving them.
            Assert.Equal(45200, item.DetectedRows);
            Assert.Equal("1,024,500.00", item.ControlTotal);
            Assert.Equal("✓ Configured", item.Status);
        }

        /// <summary>
        /// The bracketed prefix keeps only the DSN part of the connection string, without UID. The
        /// query is flattened and cut like the SQL summary: CR, LF and the two-space indent become
        /// four spaces, and the text stops after 48 characters.
        /// </summary>
        [Fact]
        public void AddOdbcSourceSummarisesDsnAndQuery()
        {
            StreamItem item = Add(d =>
            {
                d.SourceType.SelectedIndex = 1;
                d.OdbcConnString.Text = "DSN=Sales DW;UID=vantage_ro;";
                d.OdbcQuery.Text = "SELECT\r\n  INV_NO, INV_DATE FROM AR_INVOICE_LINES WHERE INV_DATE >= '2026-11-01'";
            });

            Assert.Equal("ODBC Driver / System DSN", item.SourceType);
            Assert.Equal("DSN=Sales DW;UID=vantage_ro;", item.ConnectionDetails);
            Assert.Equal("[DSN=Sales DW] SELECT    INV_NO, INV_DATE FROM AR_INVOICE_LINES...", item.FileOrQuery);
            Assert.Equal(28400, item.DetectedRows);
        }

        /// <summary>
        /// A file that exists reports its lines less the header (4 lines, 3 rows). A path that was
        /// never written gets the dialog's fixed figure for that type instead.
        /// </summary>
        [Theory]
        [InlineData(3, "CSV / TSV / Pipe Flat File", "rebates.csv", 4, 3)]
        [InlineData(2, "Excel / Access (.xlsx / OLE DB)", "missing.xlsx", -1, 1450)]
        public void AddFileSourceCountsRowsLessHeader(int sourceIndex, string sourceType, string name, int lines, int rows)
        {
            // A negative line count means no file is written, which exercises the missing-file
            // case.
            string path = lines < 0 ? Path.Combine(Folder, name) : WriteCsv(name, lines);
            StreamItem item = Add(d => { d.SourceType.SelectedIndex = sourceIndex; d.FilePath.Text = path; });

            Assert.Equal(sourceType, item.SourceType);
            Assert.Equal(path, item.ConnectionDetails);
            Assert.Equal(name, item.FileOrQuery);
            Assert.Equal(rows, item.DetectedRows);
        }

        [Fact]
        public void AddApiSourceKeepsTheUrl()
        {
            // The URL is trimmed, and the trimmed form is used for both the connection details and
            // the display text.
            StreamItem item = Add(d => { d.SourceType.SelectedIndex = 5; d.ApiUrl.Text = " https://localhost/odata/Orders "; });

            Assert.Equal("REST API / Webhook / OData", item.SourceType);
            Assert.Equal("https://localhost/odata/Orders", item.ConnectionDetails);
            Assert.Equal("https://localhost/odata/Orders", item.FileOrQuery);
            Assert.Equal(8900, item.DetectedRows);
        }

        /// <summary>
        /// A null detail marks a file source: the test writes a three-line file named after
        /// fileOrQuery, and its full path becomes the connection details.
        /// </summary>
        [Theory]
        [InlineData("ODBC Driver / System DSN", 1, "DSN=Sales DW;UID=bi;", "[DSN=Sales DW] SELECT INV_NO FROM AR_INVOICE_LINES")]
        [InlineData("SQL Server (Direct T-SQL)", 0, "Server=SQLPROD02;Database=Sales_DW", "[SQLPROD02.Sales_DW] SELECT * FROM gl_lines")]
        [InlineData("PostgreSQL / MySQL / Oracle", 4, "Server=pg01;Database=erp", "[pg01.erp] SELECT * FROM gl_lines")]
        [InlineData("Excel / Access (.xlsx / OLE DB)", 2, null, "budgets.csv")]
        [InlineData("REST API / Webhook / OData", 5, "https://localhost/odata/Orders", "https://localhost/odata/Orders")]
        [InlineData("CSV / TSV / Pipe Flat File", 3, null, "budgets.csv")]
        public void EditPreloadsTheStoredStreamAndConfirmingKeepsIt(string sourceType, int index, string details, string fileOrQuery)
        {
            details = details ?? WriteCsv(fileOrQuery, 3);
            // The sync mode and id are set to values the new-source path would not produce, so
            // keeping them proves that editing preserves the stored fields.
            var stored = new StreamItem { StreamId = "rebates", StreamName = "Stored Stream", SourceType = sourceType, ConnectionDetails = details, FileOrQuery = fileOrQuery, WatermarkCol = "updated_at", SyncMode = "Nightly Full Snapshot", ControlTotal = "42" };
            var d = new DialogDriver(Folder, stored);

            Assert.Equal("Edit Data Source Stream — Stored Stream", d.Dialog.Text);
            Assert.Equal("Stored Stream", d.StreamName.Text);
            Assert.Equal("updated_at", d.WatermarkCol.Text);
            Assert.Equal("42", d.ControlTotal.Text);
            // The stored SourceType string must map back to its combo index, including the
            // spreadsheet type pointing at a .csv path.
            Assert.Equal(index, d.SourceType.SelectedIndex);

            // Confirming without changes must return the same id, type, details, summary and sync
            // mode.
            Assert.Equal(DialogResult.OK, d.Run(() => d.Click(Confirm)));
            StreamItem item = d.Dialog.ResultStream;
            Assert.Equal(new[] { "rebates", sourceType, details, fileOrQuery, "Nightly Full Snapshot" }, new[] { item.StreamId, item.SourceType, item.ConnectionDetails, item.FileOrQuery, item.SyncMode });
        }

        /// <summary>
        /// Every preset button sets the cube, name, source type, watermark, control total and
        /// status line. Only the spreadsheet preset, source index 2, moves the delimiter to index
        /// 3; the others leave it at 0.
        /// </summary>
        [Theory]
        [InlineData("SQL Server ERP", 4, "General Ledger P&L Journal (SQL Server)", 0, "PostingDate", "SQL Live Tie-Out", "✓ Loaded SQL Server Direct T-SQL Extraction preset.")]
        [InlineData("ODBC DSN (Eclipse/P21)", 0, "Eclipse / Progress Live ODBC Invoices", 1, "INV_DATE", "ODBC Live Query", "✓ Loaded 64-bit System ODBC DSN Connector preset.")]
        [InlineData("Excel (.xlsx) Budgets/Rebates", 5, "Vendor SPA Rebate Tiers (.xlsx)", 2, "EffectiveDate", "SPA Contract Table", "✓ Loaded Excel Workbook (.xlsx / OLE DB) Connector preset.")]
        [InlineData("REST API / OData", 7, "eCommerce & CRM Orders (REST API)", 5, "updated_at", "JSON API Stream", "✓ Loaded REST API / OData JSON Connector preset.")]
        public void PresetFillsTheForm(string button, int cube, string name, int sourceIndex, string watermark, string controlTotal, string status)
        {
            var d = new DialogDriver(Folder);
            d.Run(() =>
            {
                d.Click(button);
                // The panel check sits inside Run because Control.Visible reads false while the
                // form is hidden, and that includes after the dialog closes.
                Assert.Equal(new[] { PanelOf[sourceIndex] }, VisiblePanels(d));
            });

            Assert.Equal(cube, d.Cube.SelectedIndex);
            Assert.Equal(name, d.StreamName.Text);
            Assert.Equal(sourceIndex, d.SourceType.SelectedIndex);
            Assert.Equal(watermark, d.WatermarkCol.Text);
            Assert.Equal(controlTotal, d.ControlTotal.Text);
            Assert.Equal(status, d.TestResult.Text);
            Assert.Equal(sourceIndex == 2 ? 3 : 0, d.Delimiter.SelectedIndex);
        }

        [Fact]
        public void SourceTypeShowsExactlyItsPanel()
        {
            var d = new DialogDriver(Folder);
            d.Run(() =>
            {
                // The order jumps between types so that each switch has to hide a different
                // previous panel; indices 2 and 3 share the file panel.
                foreach (int index in new[] { 5, 1, 2, 4, 3, 0 })
                {
                    d.SourceType.SelectedIndex = index;
                    Assert.Equal(new[] { PanelOf[index] }, VisiblePanels(d));
                }
            });
        }

        [Fact]
        public void OdbcListAddsMachineDsnsAndWritesTheWholeName()
        {
            var d = new DialogDriver(Folder);
            // The three built-in entries come first, then the seeded registry DSN formatted as
            // "name (driver)".
            Assert.Equal(new[] { "Eclipse_UniData_Live (64-bit System DSN)", "P21_SQLServer_DSN (64-bit System DSN)", "Infor_Progress_OpenEdge (64-bit System DSN)", "Sales DW (ODBC Driver 17 for SQL Server)" }, d.OdbcDsn.Items.Cast<string>());
            Assert.Equal(0, d.OdbcDsn.SelectedIndex);

            // Choosing a DSN rewrites the connection string with the bare DSN name, without the
            // driver suffix, and with the fixed UID and masked PWD.
            d.OdbcDsn.SelectedIndex = 3;
            Assert.Equal("DSN=Sales DW;UID=vantage_ro;PWD=••••••••;", d.OdbcConnString.Text);
            d.OdbcDsn.SelectedIndex = 1;
            Assert.Equal("DSN=P21_SQLServer_DSN;UID=vantage_ro;PWD=••••••••;", d.OdbcConnString.Text);
        }

        /// <summary>
        /// All three checks run in one shown dialog, so each click overwrites the previous result
        /// text and colour.
        /// </summary>
        [Fact]
        public void TestConnectionOnAFileCountsRowsOrDefersTheExtract()
        {
            string csv = WriteCsv("branches.csv", 4);
            var d = new DialogDriver(Folder);
            string verified = null, missing = null, empty = null;
            Color verifiedColor = Color.Empty, missingColor = Color.Empty;
            d.Run(() =>
            {
                d.SourceType.SelectedIndex = 3;
                d.FilePath.Text = csv;
                d.Click(TestConnection);
                verified = d.TestResult.Text; verifiedColor = d.TestResult.ForeColor;
                d.FilePath.Text = Path.Combine(Folder, "later.xlsx");
                d.Click(TestConnection);
                missing = d.TestResult.Text; missingColor = d.TestResult.ForeColor;
                // A path of only whitespace is trimmed to an empty file name and still counts as
                // deferred, in amber.
                d.FilePath.Text = "  ";
                d.Click(TestConnection);
                empty = d.TestResult.Text;
            });

            Assert.Equal("✓ Verified Local File 'branches.csv' (3 rows ready for extraction).", verified);
            Assert.Equal(Green, verifiedColor);
            Assert.Equal("✓ Connector configured for path 'later.xlsx' (will extract on scheduled run).", missing);
            Assert.Equal(Amber, missingColor);
            Assert.Equal("✓ Connector configured for path '' (will extract on scheduled run).", empty);
            Assert.Equal(Amber, d.TestResult.ForeColor);
        }

        /// <summary>
        /// Only the source type is set, so each message reports the dialog's default connection
        /// values for that connector.
        /// </summary>
        [Theory]
        [InlineData(4, "✓ SQL Connector syntax verified for Server 'ERP-SQL01\\ECLIPSE_DW' -> Database 'Distributor_Production_ERP'.")]
        [InlineData(1, "✓ ODBC Driver connection string & SQL query validated (DSN=Eclipse_UniData_Live).")]
        [InlineData(5, "✓ HTTPS REST/OData endpoint configured: https://erp-api.example/v2/odata/Invoices?$filter=Date ge 2026-11-01")]
        public void TestConnectionReportsTheConnector(int sourceIndex, string message)
        {
            var d = new DialogDriver(Folder);
            d.Run(() => { d.SourceType.SelectedIndex = sourceIndex; d.Click(TestConnection); });

            Assert.Equal(message, d.TestResult.Text);
            Assert.Equal(Green, d.TestResult.ForeColor);
        }

        [Fact]
        public void CancelLeavesNoResult()
        {
            var d = new DialogDriver(Folder);
            // Closing through Cancel must leave ResultStream null, which is what callers use to
            // tell that nothing was added.
            Assert.Equal(DialogResult.Cancel, d.Run(() => d.Click("Cancel")));
            Assert.Null(d.Dialog.ResultStream);
        }
    }
}
