/*
 * Base for wizard pages, holding the owning WizardWindow and the BeldeRixService passed to each
 * page. The window asks a page whether it may advance, which page follows, and whether it is the
 * last one.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using BelbeVo.Components.Service;

namespace BelbeVo.UI.Wizards
{
    public abstract class WizardPage : Page
    {
        protected readonly WizardWindow WizardWindow;
        protected readonly BeldeRixService BeldeRixService;

        /// <summary>
        /// Leaves both fields null, while the base OnPageActivated dereferences WizardWindow.
        /// </summary>
        protected WizardPage()
        {

        }

        protected WizardPage(WizardWindow wizardWindow, BeldeRixService beldeRixService)
        {
            WizardWindow = wizardWindow;
            BeldeRixService = beldeRixService;
        }

        public abstract WizardPage GetNextWizardPage();

        /// <summary>
        /// By default advancing is allowed: the task always completes with true.
        /// </summary>
        public virtual async Task<bool> ExecuteNextWizardPageTask()
        {
            return await Task.Run(() =>
            {
                return true;
            });
        }

        public virtual bool IsFinishPage
        {
            get { return false; }
        }

        public virtual bool ConfirmClose
        {
            get { return true; }
        }

        public virtual void OnPageActivated()
        {
            WizardWindow.SetPageIsValid(true);
        }
    }
}
