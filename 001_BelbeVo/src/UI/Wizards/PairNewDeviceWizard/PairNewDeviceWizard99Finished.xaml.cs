/*
 * Last page of the pairing wizard. IsFinishPage is true and GetNextWizardPage returns null, so on
 * arrival WizardWindow hides Next and Previous and relabels Cancel as Finish.
 */
using BelbeVo.Components.Service;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{
    /// <summary>
    ///     Interaction logic for PairNewDeviceWizard99Finished.xaml
    /// </summary>
    public partial class PairNewDeviceWizard99Finished
    {
        public PairNewDeviceWizard99Finished(WizardWindow wizardWindow, BeldeRixService beldeRixService) : base(wizardWindow, beldeRixService)
        {
            InitializeComponent();
        }

        public override WizardPage GetNextWizardPage()
        {
            return null;
        }

        public override bool IsFinishPage
        {
            get { return true; }
        }
    }
}
