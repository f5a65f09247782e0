/*
 * Fills the ribbon's valuer, job, template and scenario drop-downs from the local database. Each
 * row's first column becomes the item's Tag and its second column becomes the label. Loading jobs
 * also reloads the templates and puts a placeholder with an empty Tag at their head. DoSyncWindow
 * pushes the job's rows marked "A", downloads the job, and rewrites the job's rows in each
 * downloaded table locally.
 */
using System;
using System.Data;
using System.Linq;
using ElbeZo_Office_Plugin_Library.Common;
using ElbeZo_Office_Plugin_Library.RemoteSync.API;
using Microsoft.Office.Tools.Ribbon;

namespace TalvaVex
{
    // What the ribbon's drop-downs hold, from the local database, and the job's sync with the server.
    public class RibbonShared
    {
        private readonly MainRibbon _ribbon;

        public RibbonShared(MainRibbon ribbon)
        {
            _ribbon = ribbon;
        }

        // Off when the server could not be reached: edits are then not handled.
        public bool Online { get; set; } = true;

        /// <summary>
        /// Null when no template is selected, and empty when the placeholder is selected.
        /// </summary>
        public string currentTemplate => _ribbon.cboTemplate.SelectedItem?.Tag.ToString();

        public void LoadValuers()
        {
            Fill(_ribbon.cboValuers, SqlCeHelper._ExecDataSet("select ValuerID, ValuerName from Valuers"), 0);
        }

        public void LoadJobs(string valuerId, int selectedIndex)
        {
            Fill(_ribbon.cboJobs, SqlCeHelper._ExecDataSet("select JobID, JobName from Jobs where ValuerID = @p0", valuerId), selectedIndex);
            Fill(_ribbon.cboTemplate, SqlCeHelper._ExecDataSet("select ReportTemplateID, TemplateName from ReportTemplates"), 0);
            // The placeholder is inserted after Fill, so every real template moves one index down.
            _ribbon.cboTemplate.Items.Insert(0, new RibbonDropDownItem { Tag = "", Label = "Select a template" });
        }

        public void LoadScenarios(int jobId)
        {
            Fill(_ribbon.cboScenarios, SqlCeHelper._ExecDataSet("select ScenarioID, ScenarioName from Scenarios where JobID = @p0", jobId), 0);
        }

        // Sends the job's fields changed here (marked "A"), then replaces the job's local rows with what the server holds for it.
        public void DoSyncWindow(int jobId, int scenarioId, int templateId, bool showWindow)
        {
            DataSet job;
            try
            {
                DataSet changed = SqlCeHelper._ExecDataSet("select * from EFields where JobID = @p0 and _Record_Action = 'A'", jobId);
                changed.Tables[0].TableName = "EFields";
                ThisAddIn.InstantUpdate(changed);
                job = WebService.DownloadJob(jobId);
            }
            catch (Exception)
            {
                Online = false;
                // On failure the exception is rethrown after Online is cleared, and the local rows
                // stay untouched because the delete loop is never reached.
                throw;
            }
            foreach (DataTable table in job.Tables)
            {
                // Each downloaded table needs a JobID column, because the job's rows are deleted
                // before the download's rows are inserted.
                SqlCeHelper._ExecNonQuery("delete from [" + table.TableName + "] where JobID = @p0", jobId);
                string columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]"));
                // Each value binds to "@p" plus its column's ordinal, so row.ItemArray lines up
                // with the parameters: columns JobID and Name give ([JobID], [Name]) values (@p0,
                // @p1).
                string values = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "@p" + c.Ordinal));
                foreach (DataRow row in table.Rows)
                {
                    SqlCeHelper._ExecNonQuery("insert into [" + table.TableName + "] (" + columns + ") values (" + values + ")", row.ItemArray);
                }
            }
            if (showWindow)
            {
                ExceptionPublisher.PublishMessage("Job " + jobId + " synchronised.");
            }
        }

        private static void Fill(RibbonDropDown dropDown, DataSet rows, int selectedIndex)
        {
            dropDown.Items.Clear();
            foreach (DataRow row in rows.Tables[0].Rows)
            {
                dropDown.Items.Add(new RibbonDropDownItem { Tag = row[0], Label = row[1].ToString() });
            }
            // Clamps the index into the list: with 3 items, an index of 5 selects 2, and an empty
            // list gets 0.
            dropDown.SelectedItemIndex = Math.Min(selectedIndex, Math.Max(dropDown.Items.Count - 1, 0));
        }
    }
}
