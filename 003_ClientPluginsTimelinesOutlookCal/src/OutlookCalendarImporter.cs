/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into activities, and
 * also lists the calendar folders a user can pick from. GetEvents attaches to Outlook or starts
 * it, and turns the Outlook categories into groups. It then narrows each configured calendar's
 * items to the requested range, walks them one by one and builds activities grouped by category or
 * by subject. GetAllCalendarFolders walks the folder tree through LoadCalendarFolders and records
 * appointment folders under a slash-separated path. All member access goes through InvokeMember,
 * and COM objects are released with Marshal.ReleaseComObject as each loop or method finishes with
 * them.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Activities.Queryables;
using Oblatix.CyveTor.Plugins.Groups;

public static class OutlookCalendarImporter
{
    /// <summary>
    /// Returns activities for the given calendars whose occurrences overlap from..to, clipped to
    /// that range. getNewGroup and getNewActivity supply fresh instances, and useCategories chooses
    /// category groups over per-subject groups. An empty calendar list still connects to Outlook
    /// and returns an empty array.
    /// </summary>
    public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories,
        Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to)
    {
        // Declared outside the try so the finally block can release whichever Outlook instance was
        // obtained.
        object outlook = null;
        try
        {
            try
            {
                // Attaching to a running Outlook is tried first; a FileNotFoundException with
                // exactly that message is logged and the same attach call is retried once.
                try
                {
                    outlook = Marshal.GetActiveObject("Outlook.Application");
                }
                catch (FileNotFoundException e) when (e.Message == "License file cannot be found for 'System.Globalization.Calendar'")
                {
                    Debug.WriteException(e);
                    outlook = Marshal.GetActiveObject("Outlook.Application");
                }
            }
            catch (COMException ex)
            {
                // If no running instance can be attached, a new Outlook application is created
                // from its ProgID instead.
                Debug.WriteException(ex);
                outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            }

            var outlookSession = InvokeMember(outlook, "Session", BindingFlags.GetProperty);

            var activities = new List<Activity>();
            var groups = new OutlookGroups();

            var outlookNamespace = InvokeMember(outlook, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");
            // Loading categories is best-effort: a COMException keeps the groups added before it,
            // and the import goes on.
            try
            {
                var categories = (IEnumerable)InvokeMember(outlookNamespace, "Categories", BindingFlags.GetProperty);
                foreach (var category in categories)
                {
                    var categoryGroup = getNewGroup();
                    categoryGroup.Name = Convert.ToString(InvokeMember(category, "Name", BindingFlags.GetProperty));
                    categoryGroup.DisplayName = categoryGroup.Name;
                    // The Outlook color index of the category is mapped to a group color through
                    // OutlookCategoryColors.
                    categoryGroup.Color = OutlookCategoryColors.GetColor((int)InvokeMember(category, "Color", BindingFlags.GetProperty));
                    categoryGroup.SourceId = categoryGroup.Name;

                    groups.Add(categoryGroup);
                }

                Marshal.ReleaseComObject(categories);
            }
            catch (COMException)
            {//silently ignore outlook exceptions
            }

            // Outlook filter for items that overlap the range, with both dates written in the
            // current culture's "g" pattern. For example, with from 09:00 and to 17:00 on one day,
            // an item from 08:00 to 10:00 passes because 08:00 <= 17:00 and 10:00 >= 09:00.
            var dateFilter = "[Start] <= " + to.ToString("g") + " AND [End] >= " + from.ToString("g");

            foreach (var outlookCalendar in outlookCalendars)
            {
                // A calendar with no OutlookCalendarId reads the default calendar folder from the
                // MAPI namespace; any other is looked up by its entry id through the session.
                var folder = outlookCalendar.OutlookCalendarId == null
                    ? InvokeMember(outlookNamespace, "GetDefaultFolder", BindingFlags.InvokeMethod, 9) //olFolderCalendar
                    : InvokeMember(outlookSession, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);

                var items = InvokeMember(folder, "Items", BindingFlags.InvokeMethod);

                // Each calendar gets a group with its configured name and color, and
                // SetDefaultGroup is given that group before the calendar's items are read, so
                // each later calendar replaces it.
                var calendarGroup = getNewGroup();
                calendarGroup.Color = outlookCalendar.Color;
                calendarGroup.Name = outlookCalendar.Name;
                calendarGroup.DisplayName = calendarGroup.Name;
                calendarGroup.SourceId = outlookCalendar.OutlookCalendarId;
                groups.SetDefaultGroup(calendarGroup);

                // Items are sorted by start before IncludeRecurrences is set and before Restrict
                // runs, so the view returns single occurrences of recurring series in start order.
                InvokeMember(items, "Sort", BindingFlags.InvokeMethod, "[Start]", false);
                InvokeMember(items, "IncludeRecurrences", BindingFlags.SetProperty, true);
                var olApptsCalendarView = InvokeMember(items, "Restrict", BindingFlags.InvokeMethod, dateFilter);
                var olApptInView = InvokeMember(olApptsCalendarView, "GetFirst", BindingFlags.InvokeMethod);

                // Reset for each calendar, so the same subject in two calendars gets two separate
                // group objects.
                var subjectGroups = new Dictionary<string, Group>();

                // GetFirst and GetNext walk the restricted view, and a null return ends the loop.
                while (olApptInView != null)
                {
                    var occurrenceStart = (DateTime)InvokeMember(olApptInView, "Start", BindingFlags.GetProperty);
                    var occurrenceEnd = (DateTime)InvokeMember(olApptInView, "End", BindingFlags.GetProperty);
                    var isAllDayEvent = (bool)InvokeMember(olApptInView, "AllDayEvent", BindingFlags.GetProperty);

                    // All-day events count when they overlap the range, so one ending exactly at
                    // from is left out; timed ones must overlap the range and have positive length,
                    // so zero-length items are dropped.
                    var isInRange = isAllDayEvent
                        ? occurrenceStart < to && occurrenceEnd > from
                        : occurrenceStart <= to && occurrenceEnd >= from && occurrenceStart < occurrenceEnd;

                    if (isInRange)
                    {
                        // Convert.ToString turns null COM values into empty strings, so subject
                        // and location are never null below.
                        var subject = Convert.ToString(InvokeMember(olApptInView, "Subject", BindingFlags.GetProperty));
                        var location = Convert.ToString(InvokeMember(olApptInView, "Location", BindingFlags.GetProperty));
                        var entryId = Convert.ToString(InvokeMember(olApptInView, "EntryID", BindingFlags.GetProperty));
                        var body = Convert.ToString(InvokeMember(olApptInView, "Body", BindingFlags.GetProperty));

                        Activity e = getNewActivity();
                        e.SourceId = entryId;
                        // Subject "Review" with location "Room 2" gives "Review - Room 2"; an
                        // empty location gives just "Review".
                        e.DisplayName = subject + (string.IsNullOrEmpty(location) ? "" : " - " + location);

                        // Read in both modes but used only when useCategories is set, where the
                        // whole category string is the group lookup key.
                        var categories = Convert.ToString(InvokeMember(olApptInView, "Categories", BindingFlags.GetProperty));
                        if (useCategories)
                        {
                            e.Group = groups.GetGroupOrDefault(categories);
                        }
                        else
                        {
                            // Subjects are keyed in lower case, so "Standup" and "standup" share
                            // one group, which keeps the spelling and hash-based color of
                            // whichever came first.
                            var subjectKey = subject.ToLowerInvariant();
                            if (!subjectGroups.ContainsKey(subjectKey))
                            {
                                var subjectGroup = getNewGroup();
                                subjectGroup.Name = subject;
                                subjectGroup.DisplayName = subjectGroup.Name;
                                subjectGroup.Color = subject.GetHashCode();
                                subjectGroup.SourceId = subject;
                                subjectGroups[subjectKey] = subjectGroup;
                            }

                            e.Group = subjectGroups[subjectKey];
                        }

                        e.Description = body;

                        // All-day events span their days within the requested range and are
                        // marked inactive.
                        if (isAllDayEvent)
                        {
                            e.From = (from > occurrenceStart ? from : occurrenceStart).Trim();
                            e.To = (to < occurrenceEnd ? to : occurrenceEnd).Trim();
                            e.IsActive = false;
                        }
                        else
                        {
                            // Timed events are clipped like all-day ones: an occurrence from 08:00
                            // to 10:00 with from at 09:00 gets From 09:00 and To 10:00, each then
                            // passed through Trim.
                            e.From = (from > occurrenceStart ? from : occurrenceStart).Trim();
                            e.To = (to < occurrenceEnd ? to : occurrenceEnd).Trim();
                        }

                        activities.Add(e);
                    }

                    // Each occurrence is released before GetNext fetches the next, so only one
                    // item reference is held at a time.
                    Marshal.ReleaseComObject(olApptInView);
                    olApptInView = InvokeMember(olApptsCalendarView, "GetNext", BindingFlags.InvokeMethod);
                }

                Marshal.ReleaseComObject(olApptsCalendarView);
                Marshal.ReleaseComObject(items);
                Marshal.ReleaseComObject(folder);
            }

            Marshal.ReleaseComObject(outlookNamespace);
            Marshal.ReleaseComObject(outlookSession);

            // The namespace and session are released only on this normal path; the finally block
            // handles the application object.
            return activities.ToArray();
        }
        finally
        {
            if (outlook != null)
            {
                Marshal.ReleaseComObject(outlook);
            }
        }
    }

    /// <summary>
    /// Always creates an Outlook application object with no attach attempt, and returns the
    /// appointment folders found in the top three levels of the folder tree, in walk order.
    /// </summary>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        object outlook = null;
        try
        {
            outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));

            var outlookSession = InvokeMember(outlook, "Session", BindingFlags.GetProperty);
            var olFolders = InvokeMember(outlookSession, "Folders", BindingFlags.GetProperty);

            var outlookFolders = new List<OutlookCalendarFolder>();

            // Starting at level 0 with an empty path makes the top-level folder names the roots of
            // every path.
            LoadCalendarFolders(outlookFolders, string.Empty, olFolders, 0);

            Marshal.ReleaseComObject(outlookSession);
            Marshal.ReleaseComObject(olFolders);

            return outlookFolders;
        }
        finally
        {
            if (outlook != null)
            {
                Marshal.ReleaseComObject(outlook);
            }
        }
    }

    /// <summary>
    /// Walks one Folders collection with GetFirst and GetNext, adds the appointment folders to
    /// outlookFolders, and recurses into subfolders while level is 0 or 1.
    /// </summary>
    private static void LoadCalendarFolders(List<OutlookCalendarFolder> outlookFolders, string olFolderPath,
        object olFolders, int level)
    {
        var olFolder = InvokeMember(olFolders, "GetFirst", BindingFlags.InvokeMethod);
        while (olFolder != null)
        {
            try
            {
                var defaultItemType = (int)InvokeMember(olFolder, "DefaultItemType", BindingFlags.GetProperty);
                var folderName = InvokeMember(olFolder, "Name", BindingFlags.GetProperty);
                // A top-level "Mailbox" with a child "Calendar" gives "Mailbox / Calendar"; at the
                // root the name alone is used.
                var fullPath = string.IsNullOrEmpty(olFolderPath) ? Convert.ToString(folderName) : olFolderPath + " / " + folderName;

                if (defaultItemType == 1) //olAppointmentItem
                {
                    var folderId = InvokeMember(olFolder, "EntryID", BindingFlags.GetProperty);

                    var folder = new OutlookCalendarFolder();
                    folder.Name = fullPath;
                    folder.OutlookFolderId = Convert.ToString(folderId);

                    outlookFolders.Add(folder);
                }

                var olSubFolders = InvokeMember(olFolder, "Folders", BindingFlags.GetProperty);
                // Subfolders are fetched at every level but entered only at levels 0 and 1, so
                // starting from 0 the walk stops at depth 2.
                if (level <= 1)
                {
                    LoadCalendarFolders(outlookFolders, fullPath, olSubFolders, level + 1);
                }

                Marshal.ReleaseComObject(olSubFolders);
            }
            catch (Exception e)
            {
                Debug.WriteException(e);
                //log the error condition
            }
            finally
            {
                Marshal.ReleaseComObject(olFolder);
                olFolder = InvokeMember(olFolders, "GetNext", BindingFlags.InvokeMethod);
            }
        }
    }

    /// <summary>
    /// Calls a member by name through Type.InvokeMember on the object's runtime type with the
    /// default binder; the flags choose between property get, property set and method call, and
    /// args are passed by position.
    /// </summary>
    private static object InvokeMember(object instance, string member, BindingFlags memberInvokeFlags, params object[] args)
    {
        return instance.GetType().InvokeMember(member, memberInvokeFlags, null, instance, args);
    }
}
