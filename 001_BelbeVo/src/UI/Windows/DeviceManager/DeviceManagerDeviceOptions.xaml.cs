/*
 * Lets the user edit a device's throttling delay and default SIM card in a dialog. On load the
 * window builds a new view model, fills it with fixed choices and with the values held by the
 * options object passed to the constructor, and makes it the DataContext. On OK the two selections
 * are copied back into that same object, and the window closes with DialogResult true. Callers
 * read the edited object through RegisteredDeviceOptions after ShowDialog returns true.
 */
using System.Collections.ObjectModel;
using System.Windows;
using BelbeVo.Components.Icl;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Controls;
using BelbeVo.UI.Windows.DeviceManager.ViewModel;

namespace BelbeVo.UI.Windows.DeviceManager;

/// <summary>
/// Interaction logic for DeviceManagerDeviceOptions.xaml
/// </summary>
public partial class DeviceManagerDeviceOptions : Window
{
    #region Constructor(s)

    /// <summary>
    /// The options object is kept by reference and is changed in place only when OK is clicked, so
    /// cancelling leaves it as it was.
    /// </summary>
    public DeviceManagerDeviceOptions(RegisteredDeviceOptions registeredDeviceOptions)
    {
        InitializeComponent();
        RegisteredDeviceOptions = registeredDeviceOptions;
    }

    #endregion Constructor(s)

    #region Private Methods

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        // Relies on the Loaded handler having already set DataContext to this view model type.
        var viewModel = (DeviceManagerDeviceOptionsViewModel)DataContext;
        RegisteredDeviceOptions.ThrottlingDelay = viewModel.SelectedThrottlingDelay;
        RegisteredDeviceOptions.DefaultSimCardIndex = viewModel.SelectedSimCardIndex;
        DialogResult = true;
    }

    private void DeviceManagerDeviceOptions_OnLoaded(object sender, RoutedEventArgs e)
    {
        var viewModel = new DeviceManagerDeviceOptionsViewModel();

        #region Throttling Delays

        // Each entry pairs a localized label with the integer stored in ThrottlingDelay. The keys
        // label 60 and 120 as one and two minutes, so the values count seconds.
        viewModel.ThrottlingDelaysAvailable = new ObservableCollection<KeyValueViewModel<int>>(new[]
        {
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-NoDelayNotRecommended"), 0),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay1Second"), 1),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay2SecondsDefault"), 2),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay3Seconds"), 3),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay5Seconds"), 5),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay10Seconds"), 10),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay15Seconds"), 15),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay30Seconds"), 30),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay1Minute"), 60),
            new KeyValueViewModel<int>(StringResources.Get("DeviceManagerWindow-DeviceOptions-Delay2Minutes"), 120)
        });

        viewModel.SelectedThrottlingDelay = RegisteredDeviceOptions.ThrottlingDelay;

        #endregion Throttling Delays

        #region SIM Cards

        // These labels are fixed text, not resources. The values are one-based, so SIM 1 maps to
        // 1.
        viewModel.SimCardsAvailable = new ObservableCollection<KeyValueViewModel<int>>(new[]
        {
            new KeyValueViewModel<int>("SIM 1", 1),
            new KeyValueViewModel<int>("SIM 2", 2)
        });

        viewModel.SelectedSimCardIndex = RegisteredDeviceOptions.DefaultSimCardIndex;

        #endregion SIM Cards

        // Assigned after every property is filled, so the bindings first read a view model that
        // already holds both lists and both selections.
        DataContext = viewModel;
    }

    #endregion Private Methods

    #region Public Properties

    public RegisteredDeviceOptions RegisteredDeviceOptions { get; }

    #endregion Public Properties
}
