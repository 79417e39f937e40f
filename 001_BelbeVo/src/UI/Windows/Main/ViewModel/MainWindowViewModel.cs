/*
 * Holds main window view state: the page being shown and the minimum window size. Those three
 * values raise change notifications when they change. The remaining flags and device status are
 * plain auto-properties.
 */
using System.Windows;
using BelbeVo.Components;
using BelbeVo.Components.Icl;
using BelbeVo.Components.Service;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Windows.Main.ViewModel
{
    public class MainWindowViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Starts as Unknown, so the first assignment of any real page raises a change.
        /// </summary>
        private MainWindowPage _currentWindowPage = MainWindowPage.Unknown;

        /// <summary>
        /// Default minimum size is 400 by 300 until a caller changes it.
        /// </summary>
        private int _windowMinimumWidth = 400;
        private int _windowMinimumHeight = 300;

        #endregion

        #region Getters/Setters

        public MainWindowPage CurrentWindowPage
        {
            get { return _currentWindowPage; }
            set
            {
                if (_currentWindowPage == value) return;
                _currentWindowPage = value;
                OnPropertyChanged("CurrentWindowPage");
            }
        }

        public int WindowMinimumWidth
        {
            get { return _windowMinimumWidth; }
            set
            {
                if (_windowMinimumWidth == value) return;
                _windowMinimumWidth = value;
                OnPropertyChanged("WindowMinimumWidth");
            }
        }

        public int WindowMinimumHeight
        {
            get { return _windowMinimumHeight; }
            set
            {
                if (_windowMinimumHeight == value) return;
                _windowMinimumHeight = value;
                OnPropertyChanged("WindowMinimumHeight");
            }
        }

        /// <summary>
        /// These auto-properties raise no property change, so a bound view sees only the value
        /// present when it reads them.
        /// </summary>
        public bool IsDebugMode { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public RemoteDeviceStatus RemoteDeviceStatus { get; set; }

        #endregion

        #region Constructor

        public MainWindowViewModel() { }

        #endregion

    }
}
