/*
 * First wizard page, a welcome only: Next always leads to the connection-type page, and
 * ConfirmClose false lets the wizard close from here without a prompt.
 */
using BelbeVo.Components.Service;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{
    public partial class PairNewDeviceWizard00Welcome
    {
        public PairNewDeviceWizard00Welcome(WizardWindow wizardWindow, BeldeRixService beldeRixService)
            : base(wizardWindow, beldeRixService)
        {
            InitializeComponent();
        }

        public override WizardPage GetNextWizardPage()
        {
            return new PairNewDeviceWizard01ConnectionType(WizardWindow, BeldeRixService);
        }

        public override bool ConfirmClose => false;
    }
}
