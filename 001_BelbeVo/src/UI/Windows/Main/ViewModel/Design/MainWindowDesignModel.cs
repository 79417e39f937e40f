namespace BelbeVo.UI.Windows.Main.ViewModel.Design
{
    /// <summary>
    /// Lazily creates and keeps one shared instance, returned on each Instance read.
    /// </summary>
    public class MainWindowDesignModel : MainWindowViewModel
    {
        private static MainWindowDesignModel _instance;
        public static MainWindowDesignModel Instance => _instance ?? (_instance = new MainWindowDesignModel());
    }
}
