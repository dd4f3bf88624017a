/*
 * Shop page control that exposes a ShopViewModel through a dependency property and refreshes the
 * shop cards through ShopData once the control is initialized.
 */
using System.Windows;
using System.Windows.Controls;
using SwiftHub.Data;
using SwiftHub.ViewModel.Pages.Shop;

namespace SwiftHub.View.Main.Pages
{
    public partial class ShopControl : UserControl
    {
        public ShopControl()
        {
            InitializeComponent();
        }

        public ShopViewModel ShopViewModel
        {
            get => (ShopViewModel)GetValue(ShopViewModelProperty);
            set => SetValue(ShopViewModelProperty, value);
        }

        /// <summary>
        /// One ShopViewModel is created at registration and shared as the default by every
        /// ShopControl.
        /// </summary>
        public static DependencyProperty ShopViewModelProperty =
            DependencyProperty.Register("ShopViewModel", typeof(ShopViewModel), typeof(ShopControl),
                new PropertyMetadata((new ShopViewModel())));

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            ShopData.UpdateShopCards();
        }
    }
}
