// Stand-in of the host SDK's WPF views: the view base class that the parts' XAML names, the wizard page
// model and its state, commands, message boxes, translations and help topics. WPF does not run on this
// machine; these build here and run only on Windows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base of the host's views.</summary>
    public class ViewControl : UserControl
    {
    }

    public class DelegateCommand(Action execute) : ICommand
    {
        private bool canExecute;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler? CanExecuteChanged;

        bool ICommand.CanExecute(object? parameter) => CanExecute;

        public void Execute(object? parameter) => execute();
    }
}

namespace Finkit.ManicTime.Client.Main.Logic
{
    public static class ClientColorHelper
    {
        public static Color FromArgb(int argb) =>
            Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public static class ViewHelper
    {
        public static void ShowMessage(Window? owner, string message, string caption, MessageButtons buttons) =>
            MessageBox.Show(owner!, message, caption, buttons == MessageButtons.Ok ? MessageBoxButton.OK : MessageBoxButton.OKCancel);

        public static void ShowError(Window? owner, Exception? error)
        {
            if (error != null)
                MessageBox.Show(owner!, error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>What the add-timeline wizard edits: the timeline being edited, and the timelines it adds or changes.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline? EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    /// <summary>One page of a wizard.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        private bool isRefreshing;
        private bool showCancelButton;

        public string? Name { get; set; }
        public string? HelpTopic { get; set; }
        public TState State { get; set; } = default!;
        public Window? WindowHost { get; set; }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set
            {
                showCancelButton = value;
                OnPropertyChanged(nameof(ShowCancelButton));
            }
        }

        public abstract bool IsLastPage { get; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Asks the wizard's window to close with the given answer.</summary>
        public event Action<MessageButtons>? CloseRequested;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState>? GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>The host's translations; the stand-in knows only the source texts.</summary>
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string text] => text;
    }
}

namespace Finkit.ManicTime.Common
{
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
        public const string AuthenticationIssues = "help/authentication-issues";
    }
}
