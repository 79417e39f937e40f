/*
 * Shows WizardPage objects in a Frame supplied by the subclass and keeps the visited pages on a
 * stack for going back. NavigateToHomeWizardPage must run first, because it creates the stack and
 * sets CurrentWizardPage. Going back pops the same page instance, so its state is kept.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BelbeVo.Components.Service;

namespace BelbeVo.UI.Wizards
{
    public abstract class WizardWindow : Window
    {
        protected WizardPage CurrentWizardPage;
        private Stack<WizardPage> _wizardPagesStack;

        protected abstract Frame GetFrameControl();
        protected abstract Button GetNextButton();
        protected abstract Button GetPreviousButton();
        protected abstract Button GetCancelButton();

        public void SetPageIsValid(bool pageIsValid)
        {
            GetNextButton().IsEnabled = pageIsValid;
        }

        protected void NavigateToHomeWizardPage(WizardPage wizardPage)
        {
            GetFrameControl().Navigate(wizardPage);
            CurrentWizardPage = wizardPage;
            _wizardPagesStack = new Stack<WizardPage>();
        }

        /// <summary>
        /// With an empty stack nothing happens. Previous stays enabled only while there are pages
        /// left to go back to.
        /// </summary>
        protected void NavigatePrevious()
        {
            if (_wizardPagesStack.Count <= 0)
            {
                return;
            }
            CurrentWizardPage = _wizardPagesStack.Pop();
            GetFrameControl().Navigate(CurrentWizardPage);
            CurrentWizardPage.OnPageActivated();
            GetPreviousButton().IsEnabled = _wizardPagesStack.Count > 0;
        }

        protected async Task NavigateNext()
        {
            if (!await CurrentWizardPage.ExecuteNextWizardPageTask())
            {
                return;
            }
            // After Close the method goes on. For the finished page, GetNextWizardPage returns
            // null, so the next check returns.
            if (CurrentWizardPage.IsFinishPage)
            {
                Close();
            }
            var nextWizardPage = CurrentWizardPage.GetNextWizardPage();
            if (nextWizardPage == null)
            {
                return;
            }
            _wizardPagesStack.Push(CurrentWizardPage);
            GetPreviousButton().IsEnabled = true;
            CurrentWizardPage = nextWizardPage;
            GetFrameControl().Navigate(CurrentWizardPage);
            CurrentWizardPage.OnPageActivated();
            // For example, advancing from the Bluetooth page pushes it and shows the finished
            // page. Because that is a finish page, Next and Previous are hidden and Cancel reads
            // Finish.
            if (!CurrentWizardPage.IsFinishPage)
            {
                return;
            }
            GetNextButton().Visibility = Visibility.Hidden;
            GetPreviousButton().Visibility = Visibility.Hidden;
            GetCancelButton().Content = "Finish";
        }
    }
}
