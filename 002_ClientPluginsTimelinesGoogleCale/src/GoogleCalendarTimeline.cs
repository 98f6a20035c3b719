/*
 * Exposes a Google Calendar timeline's settings as typed properties over the base Timeline's
 * string-keyed store. Getters read through GetPropertyValueOrDefault and setters write through the
 * indexer, so each property's two key strings must match.
 */
namespace ClientPlugins.Timelines.GoogleCalendar
{
  using System;

  using Oblatix.CyveTor.Plugins.Timelines;

  public class GoogleCalendarTimeline : Timeline
  {
    public int GroupColor
    {
      get { return this.GetPropertyValueOrDefault<int>("group-color"); }
      set { this["group-color"] = value; }
    }

    public string InputUsername
    {
      get { return this.GetPropertyValueOrDefault<string>("input-username"); }
      set { this["input-username"] = value; }
    }

    /// <summary>
    /// The key under which the wizard stored this timeline's Google sign-in token.
    /// </summary>
    public string InputPassword
    {
      get { return this.GetPropertyValueOrDefault<string>("input-password"); }
      set { this["input-password"] = value; }
    }

    public string AccessToken
    {
      get { return this.GetPropertyValueOrDefault<string>("access-token"); }
      set { this["access-token"] = value; }
    }

    /// <summary>
    /// The whole array sits under one key: assigning a new array goes through the setter, but
    /// editing elements of the returned array does not.
    /// </summary>
    public string[] CalendarsToShow
    {
      get { return this.GetPropertyValueOrDefault<string[]>("calendars-to-show"); }
      set { this["calendars-to-show"] = value;  }
    }

    /// <summary>
    /// Passes every argument unchanged to the base constructor and adds no state of its own.
    /// </summary>
    public GoogleCalendarTimeline(
      TimelineType timelineType, 
      string typeName, 
      string genericTypeName, 
      Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
  }
}
