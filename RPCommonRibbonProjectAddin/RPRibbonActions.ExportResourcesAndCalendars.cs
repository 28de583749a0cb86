/*
 * Writes Microsoft Project resources and base calendars as comma-separated text records into a
 * shared StringBuilder, for the given project and, recursively, its inserted subprojects. Each
 * resource gets a record tagged 10, then one record tagged 17 for each pay rate of its first
 * non-null cost rate table. When a resource has a calendar, ExportXLLCalendar is called for it
 * first. Caller-owned StringCollections of GUIDs are carried through the recursion, so a resource
 * or calendar reached through several projects is exported once. Errors are caught rather than
 * thrown; with diagnostics on, a location and a message are appended to strListWhere and
 * strListError.
 */
using System;
using System.Collections.Specialized;
using Microsoft.Office.Interop.MSProject;
using System.Text;
using Task = Microsoft.Office.Interop.MSProject.Task;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        /// <summary>
        /// Appends one resource record and its pay-rate records to sb. The name is read in its own
        /// try, so a failing name leaves an empty string for both the record and the diagnostic
        /// labels, and the export goes on with the other fields.
        /// </summary>
        public static void ExportXLLResource(Resource resource, StringBuilder sb, bool bDiagnostics, ref StringCollection strListWhere, ref StringCollection strListError)
        {
            string resource_Name = "";

            try
            {
            
                resource_Name = GenerateNameString(resource.Name);

            }
            catch
            {
                // Every diagnostic in this file adds one entry to each list, so strListWhere and
                // strListError stay aligned by index.
                if (bDiagnostics)
                {
                    strListWhere.Add("Unknown resource");
                    strListError.Add("Critical error in resources. Please review your resource data");
                }
            }

            // All fields are read before the AppendLine, so a failure reading any of them writes
            // no record tagged 10 for this resource.
            try
            {
                var resource_ID = resource.ID.ToString();
                var resource_UID = resource.UniqueID.ToString();
                var resource_Code = GenerateNameString(resource.MaterialLabel.ToString());
                string resource_Maxa = GenerateNameString(resource.MaxUnits.ToString());
                var resource_Type = resource.Type.ToString();
                var resource_Intl = GenerateNameString(resource.Initials.ToString());
                string resource_Rate = GenerateNameString(resource.StandardRate.ToString());
                var resource_CalG = resource.CalendarGuid.ToString();
                string resource_Cost = resource.CostPerUse.ToString();
                var resource_Note = "";

                // Notes have their own try: on failure the note stays empty and the record is
                // still written.
                try { resource_Note = GenerateNameString(resource.Notes.ToString()); }

                catch
                {
                    if (bDiagnostics)
                    {
                        strListWhere.Add("Resource " + resource_Name);
                        strListError.Add("Critical error in resources. Please review your resource data");
                    }
                }

                // Fields follow the tag 10 in a fixed order, so readers of the output depend on
                // this sequence. For example, a resource with ID 5 and UniqueID 12 has 5 as the
                // third field and 12 as the fourth.
                sb.AppendLine(
                    "10,"
                    + resource_Name + ","
                    + resource_ID + ","
                    + resource_UID + ","
                    + resource_Code + ","
                    + resource_Maxa + ","
                    + resource_Type + ","
                    + resource_Intl + ","
                    + resource_Rate + ","
                    + resource_CalG + ","
                    + resource_Cost + ","
                    + resource_Note
                );


                if (resource.CostRateTables.Count > 0)
                {
                    try
                    {
                        foreach (CostRateTable costRateTable in resource.CostRateTables)

                        {
                            if (costRateTable != null)
                            {
                                // PayRates is indexed from 1, so the loop runs from 1 to Count
                                // inclusive; a table with 3 pay rates gives indices 1, 2 and 3 and
                                // three records tagged 17.
                                for (int payRateIndex = 1; payRateIndex <= costRateTable.PayRates.Count; payRateIndex++)
                                {
                                    PayRate payRate = costRateTable.PayRates[payRateIndex];
                                    // If the cast or a read fails, the catch below ends this
                                    // resource's pay rates, and any records tagged 17 already
                                    // appended stay in sb.
                                    var payRate_EffectiveDate = GenerateTimeString((DateTime)payRate.EffectiveDate);
                                    string payRate_Standard = GenerateNameString(payRate.StandardRate.ToString());
                                    string payRate_Cost = GenerateNameString(payRate.CostPerUse.ToString());

                                    sb.AppendLine(
                                        "17,"
                                        + payRate_EffectiveDate + ","
                                        + payRate_Standard + ","
                                        + payRate_Cost
                                    );
                                }
                                // Leaving after the first non-null table means only that table's
                                // pay rates are written.
                                break;
                            }
                        }
                    }
                    catch
                    {
                        if (bDiagnostics)
                        {
                            strListWhere.Add("Resource " + resource_Name);
                            strListError.Add("Critical error in default cost rate table");
                        }
                    }
                }
                else if (resource.CostRateTables.Count > 1 & bDiagnostics)
                {
                    strListWhere.Add("Resource " + resource_Name);
                    strListError.Add("This resource has more than one cost rate tables. RiskyProject will use only the default one");
                }

            }
            catch
            {
                if (bDiagnostics)
                {
                    strListWhere.Add("Resource " + resource_Name);
                    strListError.Add("Critical error in resources. Please review your resource data");
                }
            }
        }


        /// <summary>
        /// strListResource is shared with every recursive call and must stay the same collection
        /// for the whole export. A GUID is added before the resource is exported, so a resource
        /// that fails partway is not tried again.
        /// </summary>
        public static void ExportXLLAllResources(Project project, StringBuilder sb, StringCollection strListResource, string tempFilePathLog, bool bDiagnostics, ref StringCollection strListWhere, ref StringCollection strListError)
        {

            // One try covers this whole call: an exception stops its remaining resources and
            // subprojects. An exception inside a recursive call is caught there, so this loop goes
            // on with its next subproject.
            try
            {
                foreach (Resource resource in project.Resources)
                {
                    if (resource != null)
                    {
                        var resourceGuid = resource.Guid.ToString();
                        if (!strListResource.Contains(resourceGuid))
                        {
                            strListResource.Add(resourceGuid);

                            // Where carries the resource's name into the calendar export's
                            // diagnostics.
                            string Where = "Resource " + resource.Name;

                            // ExportXLLCalendar gets sb before ExportXLLResource does, so whatever
                            // it appends comes before this resource's record.
                            if (resource.Calendar != null)
                            {
                                ExportXLLCalendar(resource.Calendar, sb, tempFilePathLog, bDiagnostics, Where, ref strListWhere, ref strListError);
                            }

                            ExportXLLResource(resource, sb, bDiagnostics, ref strListWhere, ref strListError);

                        }
                    }
                }

                foreach (Subproject subproject in project.Subprojects)
                {
                    // The inserted project's resources are deduplicated and exported exactly like
                    // the top-level ones.
                    Project insertedProject = subproject.SourceProject;

                    foreach (Resource resource in insertedProject.Resources)
                    {
                        if (resource != null)
                        {
                            var resourceGuid = resource.Guid.ToString();
                            if (!strListResource.Contains(resourceGuid))
                            {
                                strListResource.Add(resourceGuid);
                                string Where = "Resource " + resource.Name;
                                // A material or cost resource has no calendar.
                                if (resource.Calendar != null)
                                {
                                    ExportXLLCalendar(resource.Calendar, sb, tempFilePathLog, bDiagnostics, Where, ref strListWhere, ref strListError);
                                }
                                ExportXLLResource(resource, sb, bDiagnostics, ref strListWhere, ref strListError);
                            }
                        }
                    }
                    // Recursing into the inserted project reaches its own subprojects, even when
                    // all its resources were written already. GUIDs already in strListResource are
                    // skipped, so revisiting the same project writes nothing twice.
                    ExportXLLAllResources(insertedProject, sb, strListResource, tempFilePathLog, bDiagnostics, ref strListWhere, ref strListError);
                }
            }
            catch
            {
                if (bDiagnostics)
                {
                    strListWhere.Add("Unknown resource");
                    strListError.Add("Critical error in resources. Please review data your resource data");
                }
            }

        }

        /// <summary>
        /// Walks base calendars the way ExportXLLAllResources walks resources, deduplicating by
        /// GUID in strListCalendar through the recursion. Unlike the resource walk, each top-level
        /// calendar has its own try, so one failing calendar does not stop the others.
        /// </summary>
        public static void ExportXLLAllCalendars(Project project, StringBuilder sb, StringCollection strListCalendar, string tempFilePathLog, bool bDiagnostics, ref StringCollection strListWhere, ref StringCollection strListError)
        {

            foreach (Calendar calendar in project.BaseCalendars)
            {
                if (calendar != null)
                {
                    try
                    {
                        // The GUID is read inside the try, so a calendar whose GUID cannot be read
                        // is reported as Unknown calendar and not exported.
                        var calendarGuid = calendar.Guid.ToString();

                        if (!strListCalendar.Contains(calendarGuid))
                        {
                            strListCalendar.Add(calendarGuid);
                            string Where = "Calendar " + calendar.Name;
                            ExportXLLCalendar(calendar, sb, tempFilePathLog, bDiagnostics, Where, ref strListWhere, ref strListError);
                        }

                    }
                    catch
                    {
                        if (bDiagnostics)
                        {
                            strListWhere.Add("Unknown calendar");
                            strListError.Add("Critical error in calendars. Please review data your calendar data");
                        }
                    }

                }
            }

            // The subproject calendars share one try: a failure here stops the remaining
            // subprojects of this call, while a failure inside the recursive call is caught by
            // that call.
            try
            {
                foreach (Subproject subproject in project.Subprojects)
                {
                    Project insertedProject = subproject.SourceProject;

                    foreach (Calendar calendar in insertedProject.BaseCalendars)
                    {
                        if (calendar != null)
                        {
                            var calendarGuid = calendar.Guid.ToString();

                            if (!strListCalendar.Contains(calendarGuid))
                            {
                                strListCalendar.Add(calendarGuid);
                                string Where = "Calendar " + calendar.Name;
                                ExportXLLCalendar(calendar, sb, tempFilePathLog, bDiagnostics, Where, ref strListWhere, ref strListError);
                            }

                        }
                    }
                    // The recursive call reads insertedProject's base calendars again, and since
                    // their GUIDs were just recorded they are skipped; it then reaches that
                    // project's own subprojects.
                    ExportXLLAllCalendars(insertedProject, sb, strListCalendar, tempFilePathLog, bDiagnostics, ref strListWhere, ref strListError);
                }
            }
            catch
            {
                if (bDiagnostics)
                {
                    strListWhere.Add("Unknown calendar");
                    strListError.Add("Critical error in calendars. Please review data your calendar data");
                }
            }
        }
    }
}
