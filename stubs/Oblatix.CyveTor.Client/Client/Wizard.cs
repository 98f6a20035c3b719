// Stand-in for the desktop client: the timeline wizard's page base and state, the help topics and
// the WPF base of plug-in views. Not the real client.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.Views
{
    public static partial class WebTopics
    {
        public const string HelpAddExchangeTimeline = nameof(HelpAddExchangeTimeline);
        public const string HelpAddGoogleTimeline = nameof(HelpAddGoogleTimeline);
        public const string HelpAddOutlookTimeline = nameof(HelpAddOutlookTimeline);
    }

    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    /// <summary>What a timeline wizard works on: the timeline being edited (null for a new one) and
    /// the timelines it adds or changes. AddedTimelines/NewTimelines and
    /// UpdatedTimelines/ChangedTimelines are one list each.</summary>
    public partial class TimelineEditorWizardState
    {
        public Timeline Timeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new List<Timeline>();
        public List<Timeline> UpdatedTimelines { get; } = new List<Timeline>();
        public List<Timeline> NewTimelines => AddedTimelines;
        public List<Timeline> ChangedTimelines => UpdatedTimelines;
    }

    /// <summary>One wizard page over a shared state. HeaderTitle/DisplayName and
    /// HelpTopicName/HeaderHelpUrl/WebsiteHelpUri are one value each.</summary>
    public abstract partial class WizardModel<TState> : INotifyPropertyChanged
    {
        private bool isBusy;
        private bool canMoveToNextPageIsAllowed = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<MessageButtons> MessageBoxShown;

        public TState State { get; set; }
        public string HeaderTitle { get; set; }
        public string HelpTopicName { get; set; }

        public string DisplayName { get => HeaderTitle; set => HeaderTitle = value; }
        public string HeaderHelpUrl { get => HelpTopicName; set => HelpTopicName = value; }
        public string WebsiteHelpUri { get => HelpTopicName; set => HelpTopicName = value; }

        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }

        public bool CanMoveToNextPageIsAllowed
        {
            get => canMoveToNextPageIsAllowed;
            set { canMoveToNextPageIsAllowed = value; OnPropertyChanged(nameof(CanMoveToNextPageIsAllowed)); }
        }

        public virtual bool IsLastPage => false;

        public TState GetState() => State;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        public void Cancel() => OnCancel();

        protected virtual void OnCancel()
        {
        }

        protected string _(string key) => Loc.Translate(key);

        protected void RaiseMessageBoxShown(MessageButtons buttons) => MessageBoxShown?.Invoke(buttons);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property) => OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
    }
}

namespace Oblatix.CyveTor.Client.Main.Views
{
    public partial class ViewControl : UserControl
    {
    }
}
