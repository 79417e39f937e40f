/*
 * Stores one reference-type value in the dependency property Data, so it can be set and bound like
 * any WPF dependency property. As a Freezable it can be cloned, which needs CreateInstanceCore to
 * return a new instance.
 */
using System.Windows;

namespace BelbeVo.UI
{
    public class BindingProxy<TType> : Freezable where TType : class
    {
        #region Overrides of Freezable

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy<TType>();
        }

        #endregion

        #region Properties

        public TType Data
        {
            get { return (TType) GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy<TType>), new UIPropertyMetadata(null));
        #endregion
    }
}
