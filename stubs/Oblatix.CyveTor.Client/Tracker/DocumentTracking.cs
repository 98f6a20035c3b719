// Stand-in for the tracker's document tracking contract that document plug-ins (006) implement
// and the tracker calls with the active window. Not the real tracker.
using System;
using Oblatix.CyveTor.Shared.DocumentTracking;

namespace CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class ApplicationInfo
    {
        public string Name { get; set; }
        public string WindowTitle { get; set; }
    }
}

namespace CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    public enum DocumentCacheOption
    {
        Off
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }
}

namespace Oblatix.CyveTor.Shared.DocumentTracking
{
    public class DocumentInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
    }

    public static class DocumentTypes
    {
        public const string File = "File";
    }
}
