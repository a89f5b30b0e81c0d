/*
 * Holds the launcher's display state: account details and point balances, download progress
 * figures, and the visibility, enabled state and caption of the play, update, repair and
 * reload-currencies controls. Each setter stores the value and raises PropertyChanged with the
 * property's name, so bound controls refresh. No setter validates, converts or compares values, so
 * every assignment notifies, even one that repeats the current value.
 */
using IxreNex.Library;
using System.ComponentModel;
using System.Windows;

namespace IxreNex.ViewModels
{
    public class LauncherViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The account and point values are kept as strings and shown exactly as the caller sets
        /// them; nothing here parses them.
        /// </summary>
        private string _username;
        private string _rank;
        private string _nickname;
        private string _donatePoints;
        private string _dpName;
        private string _votePoints;
        private string _speed;
        private string _eta;
        /// <summary>
        /// Not clamped, so its range is whatever the caller writes.
        /// </summary>
        private int _downloadProgress;
        private string _downloaded;
        private string _totalToDownload;
        private bool _isUpdating;
        private bool _isRepairVisible;
        private bool _isRepairEnabled;
        private bool _isReloadingCurrencies;
        /// <summary>
        /// With no initializer this starts as Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _isPlayVisible;
        /// <summary>
        /// The update and cancel controls start Collapsed and so take no layout space until shown.
        /// </summary>
        private Visibility _isUpdateVisible = Visibility.Collapsed;
        private Visibility _isCancelUpdateVisible = Visibility.Collapsed;
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the download details' layout space while they are
        /// invisible.
        /// </summary>
        private Visibility _isDownloadDetailsVisible = Visibility.Hidden;
        /// <summary>
        /// Like the play control, this and the reload-currencies button start Visible by default.
        /// </summary>
        private Visibility _isUpdateButtonVisible;
        private Visibility _isReloadCurrenciesButtonVisible;
        private Visibility _isReloadCurrenciesSpinnerVisible = Visibility.Hidden;
        /// <summary>
        /// The repair button starts Collapsed, while the separate bool IsRepairVisible starts
        /// false; setting one does not change the other.
        /// </summary>
        private Visibility _isRepairButtonVisible = Visibility.Collapsed;
        /// <summary>
        /// Default captions, shown until a caller replaces them.
        /// </summary>
        private string _playButtonContent = "PLAY";
        private string _updateButtonContent = "UPDATE";
        private string _repairButtonContent = "REPAIR";
        /// <summary>
        /// Play starts enabled, while the home button and repair start disabled as bools default to
        /// false.
        /// </summary>
        private bool _isPlayEnabled = true;
        private bool _isHomeButtonEnabled;

        public string Username
        {
            get => _username;
            // The setter pattern is the same for every property: store, then notify by name.
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        public string Rank
        {
            get => _rank;
            set { _rank = value; OnPropertyChanged(nameof(Rank)); }
        }

        public string Nickname
        {
            get => _nickname;
            set { _nickname = value; OnPropertyChanged(nameof(Nickname)); }
        }

        public string DonatePoints
        {
            get => _donatePoints;
            set { _donatePoints = value; OnPropertyChanged(nameof(DonatePoints)); }
        }

        public string DPName
        {
            get => _dpName;
            set { _dpName = value; OnPropertyChanged(nameof(DPName)); }
        }

        public string VotePoints
        {
            get => _votePoints;
            set { _votePoints = value; OnPropertyChanged(nameof(VotePoints)); }
        }

        public string Speed
        {
            get => _speed;
            set { _speed = value; OnPropertyChanged(nameof(Speed)); }
        }

        public string Eta
        {
            get => _eta;
            set { _eta = value; OnPropertyChanged(nameof(Eta)); }
        }

        public int DownloadProgress
        {
            get => _downloadProgress;
            set { _downloadProgress = value; OnPropertyChanged(nameof(DownloadProgress)); }
        }

        public string Downloaded
        {
            get => _downloaded;
            set { _downloaded = value; OnPropertyChanged(nameof(Downloaded)); }
        }

        public string TotalToDownload
        {
            get => _totalToDownload;
            set { _totalToDownload = value; OnPropertyChanged(nameof(TotalToDownload)); }
        }

        public bool IsUpdating
        {
            get => _isUpdating;
            set { _isUpdating = value; OnPropertyChanged(nameof(IsUpdating)); }
        }

        /// <summary>
        /// Independent of IsRepairButtonVisible; code that hides repair must set whichever one the
        /// view binds.
        /// </summary>
        public bool IsRepairVisible
        {
            get => _isRepairVisible;
            set { _isRepairVisible = value; OnPropertyChanged(nameof(IsRepairVisible)); }
        }

        public bool IsRepairEnabled
        {
            get => _isRepairEnabled;
            set { _isRepairEnabled = value; OnPropertyChanged(nameof(IsRepairEnabled)); }
        }

        public bool IsReloadingCurrencies
        {
            get => _isReloadingCurrencies;
            set { _isReloadingCurrencies = value; OnPropertyChanged(nameof(IsReloadingCurrencies)); }
        }

        /// <summary>
        /// Typed as Visibility rather than bool, so it can be bound directly to a control's
        /// Visibility.
        /// </summary>
        public Visibility IsPlayVisible
        {
            get => _isPlayVisible;
            set { _isPlayVisible = value; OnPropertyChanged(nameof(IsPlayVisible)); }
        }

        public Visibility IsUpdateVisible
        {
            get => _isUpdateVisible;
            set { _isUpdateVisible = value; OnPropertyChanged(nameof(IsUpdateVisible)); }
        }

        public Visibility IsCancelUpdateVisible
        {
            get => _isCancelUpdateVisible;
            set { _isCancelUpdateVisible = value; OnPropertyChanged(nameof(IsCancelUpdateVisible)); }
        }

        public Visibility IsDownloadDetailsVisible
        {
            get => _isDownloadDetailsVisible;
            set { _isDownloadDetailsVisible = value; OnPropertyChanged(nameof(IsDownloadDetailsVisible)); }
        }

        public Visibility IsUpdateButtonVisible
        {
            get => _isUpdateButtonVisible;
            set { _isUpdateButtonVisible = value; OnPropertyChanged(nameof(IsUpdateButtonVisible)); }
        }

        public Visibility IsReloadCurrenciesButtonVisible
        {
            get => _isReloadCurrenciesButtonVisible;
            set { _isReloadCurrenciesButtonVisible = value; OnPropertyChanged(nameof(IsReloadCurrenciesButtonVisible)); }
        }

        public Visibility IsReloadCurrenciesSpinnerVisible
        {
            get => _isReloadCurrenciesSpinnerVisible;
            set { _isReloadCurrenciesSpinnerVisible = value; OnPropertyChanged(nameof(IsReloadCurrenciesSpinnerVisible)); }
        }

        public Visibility IsRepairButtonVisible
        {
            get => _isRepairButtonVisible;
            set { _isRepairButtonVisible = value; OnPropertyChanged(nameof(IsRepairButtonVisible)); }
        }

        public string PlayButtonContent
        {
            get => _playButtonContent;
            set { _playButtonContent = value; OnPropertyChanged(nameof(PlayButtonContent)); }
        }

        public string UpdateButtonContent
        {
            get => _updateButtonContent;
            set { _updateButtonContent = value; OnPropertyChanged(nameof(UpdateButtonContent)); }
        }

        public string RepairButtonContent
        {
            get => _repairButtonContent;
            set { _repairButtonContent = value; OnPropertyChanged(nameof(RepairButtonContent)); }
        }

        public bool IsPlayEnabled
        {
            get => _isPlayEnabled;
            set { _isPlayEnabled = value; OnPropertyChanged(nameof(IsPlayEnabled)); }
        }

        public bool IsHomeButtonEnabled
        {
            get => _isHomeButtonEnabled;
            set { _isHomeButtonEnabled = value; OnPropertyChanged(nameof(IsHomeButtonEnabled)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no one has subscribed. The name passed must match the property; the
        /// nameof calls keep them matched when a property is renamed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
